// The in-app purchases' UI feedback: waiting panel while a purchase or restore runs, then success, failure or nothing on a cancelled one.
using UnityEngine;

namespace SoccerInApps_Utils
{
	public class SoccerInAppsUiHelper
	{
		public void RefreshShop()
		{
			if (UIManager.Instance != null)
				UIManager.Instance.BroadcastMessage("UpdateInterface", SendMessageOptions.DontRequireReceiver);
		}

		public void ShowFeedback_Processing()
		{
			ShowWaiting("feedback_please_wait");
		}

		public void ShowFeedback_ProcessingRestore()
		{
			ShowWaiting("feedback_please_wait");
		}

		public void HideUiFeedback()
		{
			if (UIRoot.Instance != null)
				UIRoot.Instance.RemoveWaitingPanel();
		}

		public void ShowUiFeedback_Success(string productId, bool isCash, int shopIndex)
		{
			string title = LocalizationManager.Instance.GetLocaleString("purchase_completed_title");
			string descr = LocalizationManager.Instance.GetLocaleString("purchase_completed_descr");
			int amount = ConfigurationManager.Instance.GetProductInfo(productId).amount;
			UIRoot.Instance.ShowAcquisitionFeedback(title, descr, amount, isCash, shopIndex);
		}

		public void ShowCustomUiFeedback_Success(string productId, JalneLio.Utils.InAppPurchase purchase)
		{
			string title = LocalizationManager.Instance.GetLocaleString("purchase_completed_title");
			string descr = LocalizationManager.Instance.GetLocaleString("purchase_completed_descr");
			UIRoot.Instance.ShowAcquisitionFeedback(title, descr);
		}

		public void ShowUiFeedback_NativeRestoreSuccess()
		{
			UIRoot.Instance.ShowFeedbackMessage(LocalizationManager.Instance.GetLocaleString("purchase_completed_title"), LocalizationManager.Instance.GetLocaleString("purchase_completed_descr"));
		}

		public void ShowUiFeedback_Aborted()
		{
			Debug.Log("In-app purchase cancelled");
		}

		public void ShowUiFeedback_Failed()
		{
			UIRoot.Instance.ShowFeedbackNegativeMessage("feedback_error");
		}

		public void ShowUiFeedback_ServerError()
		{
			UIRoot.Instance.ShowFeedbackNegativeMessage("feedback_error");
		}

		public void ShowUiFeedback_TimeOut()
		{
			UIRoot.Instance.ShowFeedbackNegativeMessage("feedback_connection_null");
		}

		void ShowWaiting(string localeKey)
		{
			if (UIRoot.Instance != null)
				UIRoot.Instance.ShowWaitingPanel(LocalizationManager.Instance.GetLocaleString(localeKey), true, 0f);
		}
	}
}
