using DALTETEC.Core;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

/// <summary>
/// Base for selectable reward items: subclasses fill itemId and productType in SetupById, and
/// report clicks through TriggerItemClicked to OnItemClickedListeners.
/// </summary>
public abstract class UIGenericItem : MonoBehaviour 
{
	public delegate void OnItemClicked(UIGenericItem clickedItem);

	protected int itemId;
	public bool isSelected { get; protected set;}
	protected UIRewardPickerPage.ProductType productType; 
	
	public int ItemId {get{return itemId;}}
	public UIRewardPickerPage.ProductType ProductType {get{return productType;}}

	public event OnItemClicked OnItemClickedListeners;

	public virtual void OnWillDestroy()
	{
	}

	/// <summary>
	/// Does nothing when no listener is subscribed.
	/// </summary>
	protected void TriggerItemClicked()
	{
		if (OnItemClickedListeners != null) 
		{
			OnItemClickedListeners(this);
		}
	}

	public abstract void SetSelectFeedback (bool val);
	public abstract string GetWantedNextPage ();

	public abstract void SetupById(int id, bool isSelected, int rewardAmount=0);
		
}
