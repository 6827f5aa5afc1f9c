using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps four bag slots and one shared countdown for the bag in the waiting state.
/// </summary>
public class TimedBagManager : Manager<TimedBagManager>
{
	public static bool AreTimedBagsEnabled = true;
	
	// Slot where the player can store the time bags and what is the status of each one
	public List<TimedBag> BagsSlots = new List<TimedBag>();
	public TimedBag lastBagWon;
	public bool WhouldWonTimedBag = false;
	public bool HaveWonTimedBag = false;
	
	// Variable that stores the bag currently opening
	private TimedBag currentOpeningBag = null;
	private TimedBag currentBagReady = null;
	public TimedBag currentSelectedBag = null;
	
	// Current time remaining for the bag opening 
	private float CurrentBagTimer = -1f;
	public bool TimerStarted = false;
	public UITimedBagItem currentOpeningBagItem; 
	
	// Variable to account for the server time
	private float timerDelay = -1f;
	
	//***********************************************
	// INITIALIZE THE LISTS
	//***********************************************
	/// <summary>
	/// Initialize the game with no slot taken
	/// </summary>
	public void Initialize()
	{
		// Four null entries are four empty slots, indices 0 to 3.
		BagsSlots = new List<TimedBag>();
		BagsSlots.Add(null);
		BagsSlots.Add(null);
		BagsSlots.Add(null);
		BagsSlots.Add(null);
	}
	
	/// <summary>
	/// Read the information from the server and initialize the bags state accordingly
	/// </summary>
	/// <param name="userTimedBagList">User timed bag list.</param>
	public void Initialize(List<soccer.user_timed_bag> userTimedBagList)
	{
		// Erase previous data
		BagsSlots = new List<TimedBag>();
		BagsSlots.Add(null);
		BagsSlots.Add(null);
		BagsSlots.Add(null);
		BagsSlots.Add(null);
		
		// Read from the server data
		foreach(soccer.user_timed_bag newbag in userTimedBagList)
		{
			// Closed bags take no slot.
			if(newbag.status != soccer.user_timed_bag.status_enum.CLOSED)
			{
				TimedBag newTimedBagSlot = new TimedBag();
				// A bag whose id has no configuration is dropped, leaving its slot empty.
				newTimedBagSlot.data = ConfigurationManager.Instance.GetTimedBagInfo((int)newbag.id);
				
				if(newTimedBagSlot.data != null)
				{
					newTimedBagSlot.timeMax = newTimedBagSlot.data.TimeMax;
					// Parses by name, so each server status name needs a TimedBagState member of
					// the same name, or Enum.Parse throws.
					newTimedBagSlot.state = (TimedBag.TimedBagState)System.Enum.Parse(typeof(TimedBag.TimedBagState), newbag.status.ToString());
					// Server slots are 1-based, local ones 0-based: server slot 1 is index 0.
					newTimedBagSlot.slotId = newbag.slot-1;
					
					if(newTimedBagSlot.state == TimedBag.TimedBagState.waiting && (int)newbag.seconds_remaining > 0)
					{
						newTimedBagSlot.expirationTimeReceived = (int)newbag.expiration_time;
						newTimedBagSlot.remainingTimeReceived = (int)newbag.seconds_remaining;
						// There is one shared countdown, so if several bags are waiting, the last
						// one read sets it.
						startTimer(newTimedBagSlot.remainingTimeReceived);
					}
				
					// A waiting bag with no time left is shown as ready and starts no countdown.
					if(newTimedBagSlot.state == TimedBag.TimedBagState.waiting && (int)newbag.seconds_remaining <= 0)
					{
						newTimedBagSlot.expirationTimeReceived = (int)newbag.expiration_time;
						newTimedBagSlot.remainingTimeReceived = (int)newbag.seconds_remaining;
						
						newTimedBagSlot.state = TimedBag.TimedBagState.ready;
					}
				
					// A server slot outside 1 to 4 throws ArgumentOutOfRangeException.
					BagsSlots[newbag.slot-1] = newTimedBagSlot;
				}
			}
		}
	}
	
	/// <summary>
	/// Return true if there is a slot available, false if all the slots are full
	/// </summary>
	public bool checkFreeSlots()
	{
		// While timed bags are disabled, no slot counts as free.
		if (!AreTimedBagsEnabled)
			return false;
		
		for(int i= 0; i<BagsSlots.Count; i++)
		{
			if(BagsSlots[i]==null)
			{
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Adds a timedBag in the an available slot the player can display the content when pressing on the bag
	/// </summary>
	public bool AddBagInSlot(TimedBag tBag)
	{
		// Fills the lowest empty slot; with all slots taken, returns false and leaves tBag
		// untouched.
		for(int i= 0; i<BagsSlots.Count; i++)
		{
			if(BagsSlots[i]==null)
			{
				BagsSlots[i] = tBag;
				tBag.slotId = i;
				lastBagWon = tBag;
				return true;
			}
		}
		return false;
	}
	/// <summary>
	/// Adds a TimedBag with the given configuration id in an available slot
	/// </summary>
	public bool AddBagInSlot(int id)
	{
		TimedBag newBag = new TimedBag();
		newBag.data = ConfigurationManager.Instance.GetTimedBagInfo(id);
		newBag.timeMax = newBag.data.TimeMax;
		// New bags start as collected and count down only after a start request succeeds.
		newBag.state = TimedBag.TimedBagState.collected;
		return AddBagInSlot(newBag);
	}
	
	// Remove the Timed bag content and put it back in the free slot pool
	public void RemoveBagInSlot(TimedBag bag)
	{
		// slotId must still be the index the bag was stored at.
		BagsSlots[bag.slotId] = null;
		currentSelectedBag = null;
	}
	
	public void AskForTimedBagCheat()
	{
		// Steps the remaining time down to 600, 60 or 10 seconds before sending it, e.g. 1500
		// becomes 600 and 45 becomes 10; 5 stays 5.
		if(CurrentBagTimer>3700f)
			CurrentBagTimer = 3700f;
		
		if(CurrentBagTimer>600f)
			CurrentBagTimer = 600f;
		else if(CurrentBagTimer>60f)
			CurrentBagTimer = 60f;
		else if(CurrentBagTimer>10f)
			CurrentBagTimer = 10f;
		
		ServerConnection.Instance.PurchaseProductTest("timed_bag_cheat",(int)CurrentBagTimer, false);
	}
	
	public void removeTenMinnutesCheat()
	{
		CurrentBagTimer -= 600;
		ServerConnection.Instance.PurchaseProductTest("timed_bag_cheat",(int)CurrentBagTimer, false);
	}
	
	/// <summary>
	/// Ask the server to give you a new timed bag
	/// </summary>
	public void getTimedBag()
	{
		ServerConnection.Instance.AskForTimedBag();
	}
	
	//***********************************************
	// SEND OPENING REQUEST TO THE SERVER
	//***********************************************
	/// <summary>
	/// Ask the server to send the opening time for the id contained in the given slot
	/// </summary>
	/// <param name="slotId">Slot identifier 0<3 in the BagsSlot List</param>
	public void sendStartTimedBag(int slotId)
	{
		if(BagsSlots[slotId] != null)
		{
			// Converts back to the server's 1-based slot number.
			ServerConnection.Instance.SendStartTimedBag(slotId+1);
		}
	}
	/// <summary>
	/// Send the start time command to the server
	/// </summary>
	/// <param name="slot">Bag to start opening</param>
	public void SendStartTimedBag(TimedBag slot)
	{
		// currentOpeningBag is set before the reply, so repeated requests for the same bag send
		// only one message.
		if(slot != currentOpeningBag)
		{
			currentOpeningBag = slot;
			sendStartTimedBag(slot.slotId);
		}
	}
	
	/// <summary>
	/// Receives the response after sending the Timed Bag stating that is his Time to open up.
	/// </summary>
	/// <param name="response">proto class with </param>
	public void receivedStartTimedBagResponse(soccer.start_timed_bag_for_slot_response response)
	{
		if(response.result == soccer.start_timed_bag_for_slot_response.result_enum.SUCCESS)
		{
			// Only the first entry of user_timed_bags is used.
			int expiration_time = (int)response.user_timed_bags[0].expiration_time;
			int seconds_remaining = (int)response.user_timed_bags[0].seconds_remaining;
			
			currentOpeningBag.expirationTimeReceived = (int)response.user_timed_bags[0].expiration_time;
			currentOpeningBag.remainingTimeReceived = (int)response.user_timed_bags[0].seconds_remaining;
			
			startTimer(currentOpeningBag.remainingTimeReceived);
			currentOpeningBag.setState(TimedBag.TimedBagState.waiting);
		}
		else
		{
			// On failure the bag returns to collected and the cache is cleared, so the same bag
			// can be requested again.
			if(currentOpeningBag != null)
			{
				currentOpeningBag.setState(TimedBag.TimedBagState.collected);
				// Needs currentOpeningBagItem set by the UI before the request.
				currentOpeningBagItem.Setup(currentOpeningBag, false);
			}
			currentOpeningBag = null;
		}
		
		// Close the info panel if it is open
		if(UIRoot.Instance.infoTimedBagPanel.activeInHierarchy)
			UIRoot.Instance.infoTimedBagPanel.GetComponent<UIInfoTimedBagsPanel>().OnClosePanel();
		
		// Update UI
		if(UIRoot.Instance.RewardPage.gameObject.activeInHierarchy)
		{
			UIRoot.Instance.RewardPage.ToggleLoading(false);
		}
		if(UIRoot.Instance.MainPage.gameObject.activeInHierarchy)
		{
			UIRoot.Instance.MainPage.SendMessage("UpdateInterface", SendMessageOptions.DontRequireReceiver);
			UIRoot.Instance.MainPage.ToggleLoading(false);
		}
	}
	
	/// <summary>
	/// Get the current opening bag
	/// </summary>
	public TimedBag getCurrentOpeningBag()
	{
		// With nothing cached, this falls back to the first waiting slot.
		if(currentOpeningBag == null)
			IsThereBagOpening();
		
		return currentOpeningBag;
	}
	
	public TimedBag getCurrentReadyBag()
	{
		// With nothing cached, this falls back to the first ready slot.
		if(currentBagReady == null)
			IsThereBagReady();
		
		return currentBagReady;
	}
	
	/// <summary>
	/// Returns true if there is a bag currently opening and sets it up in the currentOpeningBag
	/// </summary>
	public bool IsThereBagOpening()
	{
		if (!AreTimedBagsEnabled ||
		    BagsSlots == null)
			return false;
		
		for(int i= 0; i<BagsSlots.Count; i++)
		{
			if(BagsSlots[i]!=null &&BagsSlots[i].state == TimedBag.TimedBagState.waiting)
			{
				currentOpeningBag = BagsSlots[i];
				return true;
			}
		}
		return false;
	}
	
	
	/// <summary>
	/// Returns the number of slots holding a bag
	/// </summary>
	public int FullSlotsNumber()
	{
		if (!AreTimedBagsEnabled ||
		    BagsSlots == null)
			return 0;
		
		int fullSlotsCounter = 0;
		for(int i= 0; i<BagsSlots.Count; i++)
		{
			if(BagsSlots[i]!=null)
				fullSlotsCounter ++;
		}
		return fullSlotsCounter;
	}
	
	/// <summary>
	/// Returns true if there is a bag ready to open and sets it up in the currentBagReady
	/// </summary>
	/// <returns></returns>
	public bool IsThereBagReady()
	{
		if (!AreTimedBagsEnabled ||
		    BagsSlots == null)
			return false;
		
		for(int i= 0; i<BagsSlots.Count; i++)
		{
			if(BagsSlots[i]!=null && BagsSlots[i].state == TimedBag.TimedBagState.ready)
			{
				currentBagReady = BagsSlots[i];
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Get the time at which the current opening bag will be ready
	/// </summary>
	/// <returns>The time to opening bags.</returns>
	public float TimeToOpeningBags()
	{
		if (!AreTimedBagsEnabled ||
		    BagsSlots == null)
			return -1f;
		
		float remainingTime = -1f;
		
		if(CurrentBagTimer > 0f)
		{
			// This is an absolute moment on the native realtime clock, not a duration: clock at
			// 100 s with 30 s left gives 130.
			remainingTime = PluginsUtils.GetNativeRealtimeSinceStartup() + CurrentBagTimer;
			
			if(remainingTime < 0f)
				remainingTime = -1f;
		}
		
		return remainingTime;
	}
	
	public float CurrentOpeningBagTimer()
	{
		return CurrentBagTimer;
	}
	
	public int CurrentOpeningPrice()
	{
		// Price is remaining time priced per block, rounded up: 125 s left at 1 per 60 s gives
		// ceil(2.08) = 3.
		return Mathf.CeilToInt(CurrentBagTimer * currentOpeningBag.data.OpenPricePerTime / (float)currentOpeningBag.data.TimePerPrice);
	}
	private void startTimer(int seconds)
	{
		TimerStarted = true;
		// Counting holds for one second after the server value arrives, e.g. a start at Time.time
		// 50 starts counting at 51.
		timerDelay = Time.time + 1;
		CurrentBagTimer = seconds;
	}
	
	private void timerEnded()
	{
		TimerStarted = false;
		CurrentBagTimer = -1;
		// The bag moved to ready is the cached opening bag, or the first waiting slot if none is
		// cached.
		getCurrentOpeningBag().setState(TimedBag.TimedBagState.ready);
	}
	
	//***********************************************
	// NOTIFIED EVENTS METHODS
	//***********************************************
	/// <summary>
	/// Stop the counting timer instantly
	/// </summary>
	public void stopTimer()
	{
		timerEnded();
	}
	/// <summary>
	/// Opens the bag Page with its content
	/// </summary>
	public void openBag()
	{
		// Only RewardPage and MainPage open the bag page; on any other page nothing happens.
		if(Manager<UIManager>.Get().ActivePageName == "RewardPage")
			UIRoot.Instance.RewardPage.GetComponent<UIRewardPage>().GoToOpenBagPage(currentSelectedBag);
		if(Manager<UIManager>.Get().ActivePageName == "MainPage")
		{
			UIOpenBagPage.FromTimedBags = true;
			UIRoot.Instance.MainPage.GetComponent<UIMainPage>().GoToOpenBagPage(currentSelectedBag);
		}
	}
	
	
	void Update()
	{
		// Timer for timed Bag Counting
		if (TimerStarted)
		{
			// Account for the server start and end time
			if(timerDelay > 0f && Time.time >= timerDelay)
			{
				timerDelay = -1f;
			}
			
			if(timerDelay > 0f)
				return;
			
			CurrentBagTimer -= Time.deltaTime;
			// The countdown ends when one second remains, not at zero.
			if(CurrentBagTimer <= 1f)
			{
				timerEnded();
			}
		}
	}
}
