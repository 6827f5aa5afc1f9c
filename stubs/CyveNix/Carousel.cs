// Stand-in for the CyveNix promo carousel: shows its items one at a time, by priority, each for as long as the item says.
using System.Collections.Generic;

namespace CyveNix.Carousel
{
	public interface CarouselItemDeactivationListener
	{
		void OnItemDeactivated(CarouselItem item, bool advanceForward);
	}

	public abstract class CarouselItem
	{
		CarouselItemDeactivationListener deactivationListener;

		public string ItemId { get; private set; }
		public int Priority { get; private set; }

		public CarouselItem(string itemId, int priority)
		{
			ItemId = itemId;
			Priority = priority;
		}

		public void SetDeactivationListener(CarouselItemDeactivationListener listener)
		{
			deactivationListener = listener;
		}

		protected void OnDeactivated(bool advanceForward)
		{
			if (deactivationListener != null)
			{
				deactivationListener.OnItemDeactivated(this, advanceForward);
			}
		}

		public abstract void NotifyActivation(bool advanceForward);
		public abstract void ResetLogic();
		public abstract void PauseLogic();
		public abstract void ResumeLogic();
		public abstract void Update(float deltaTime);
		public abstract void DeactivateImmediately();
		public abstract void Dispose();
	}

	public class Carousel : CarouselItemDeactivationListener
	{
		readonly List<CarouselItem> items = new List<CarouselItem>();
		int currentIndex = -1;

		public CarouselItem CurrentItem
		{
			get { return currentIndex >= 0 && currentIndex < items.Count ? items[currentIndex] : null; }
		}

		public int CurrentItemIndex
		{
			get { return currentIndex; }
		}

		public List<CarouselItem> GetPresentableItems()
		{
			return new List<CarouselItem>(items);
		}

		public void AddItem(CarouselItem item)
		{
			RemoveItem(item.ItemId);
			int index = 0;
			while (index < items.Count && items[index].Priority >= item.Priority)
			{
				index++;
			}
			items.Insert(index, item);
			if (currentIndex >= index)
			{
				currentIndex++;
			}
		}

		public void RemoveItem(string itemId)
		{
			int index = items.FindIndex(i => i.ItemId == itemId);
			if (index < 0)
			{
				return;
			}
			CarouselItem item = items[index];
			items.RemoveAt(index);
			if (index == currentIndex)
			{
				currentIndex = -1;
				item.DeactivateImmediately();
				Activate(index, true);
			}
			else if (index < currentIndex)
			{
				currentIndex--;
			}
			item.Dispose();
		}

		public void Refresh()
		{
			if (CurrentItem == null && items.Count > 0)
			{
				Activate(0, true);
			}
		}

		public void Reset()
		{
			CarouselItem current = CurrentItem;
			currentIndex = -1;
			if (current != null)
			{
				current.DeactivateImmediately();
			}
			foreach (CarouselItem item in items)
			{
				item.Dispose();
			}
			items.Clear();
		}

		public void Update(float deltaTime)
		{
			if (CurrentItem != null)
			{
				CurrentItem.Update(deltaTime);
			}
		}

		void Activate(int index, bool advanceForward)
		{
			if (items.Count == 0)
			{
				currentIndex = -1;
				return;
			}
			currentIndex = ((index % items.Count) + items.Count) % items.Count;
			items[currentIndex].NotifyActivation(advanceForward);
		}

		void CarouselItemDeactivationListener.OnItemDeactivated(CarouselItem item, bool advanceForward)
		{
			int index = items.IndexOf(item);
			if (index < 0 || index != currentIndex)
			{
				return;
			}
			currentIndex = -1;
			Activate(advanceForward ? index + 1 : index - 1, advanceForward);
		}
	}
}
