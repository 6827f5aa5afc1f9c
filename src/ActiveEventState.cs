/*
 * Holds the client-side state of one special event: six countdown timers, whether the player is in
 * the event, and stage, lives and reward-counter progress, plus a snapshot of the previous
 * progress for animating changes. The constructor and SetData take server values, and SetTimers
 * replaces the countdowns. UpdateTimers counts the timers down each frame; when the start or a
 * session boundary is crossed it asks the server for fresh status, and for other crossings it
 * raises OnEventStateUpdated. The state queries are worked out from the timer signs, HasFixedLenth
 * and the playing flags. thisEvent is not set by the constructor, and it must be assigned before
 * IsCompleted, ToString or the reward helpers dereference it.
 */
using System;
using System.Collections.Generic;
using System.Text;

public class ActiveEventState
{
	public int thisEventId;
	public SpecialEventDescription thisEvent;

	public bool isPlaying;
	public bool wasPlayingInLastSession;
	/// <summary>
	/// Null means unknown, and the constructor leaves it null. SetData only switches it from false
	/// to true, so while it is null that branch is skipped.
	/// </summary>
	public bool? wasCompletedInLastSession;

	public ActiveEventProgress currentProgress;
	/// <summary>
	/// Copy of the progress as it was before the last change SetData saw. It is null until such a
	/// change arrives, and the usePrev reward lookups read it without a null check.
	/// </summary>
	public ActiveEventProgress previousProgress;
	public List<BagsProduct> lastCupReward;
	public List<int> allowedTierIds;

	public int customFee;
	public int customPrize;
	/// <summary>
	/// Holds a stage id rather than a position, since StageHasAnyPrize resolves it with
	/// GetStageById.
	/// </summary>
	public int maxStageReached;
	public int lastStageReached;

	// Wait for start event
	public float secsToComingSoon;
	/// <summary>
	/// All six countdowns are in seconds, and negative means passed. UpdateTimers only decrements a
	/// timer while it is above -1, so a passed timer stops a little past -1: 0.3 with steps of 0.5
	/// becomes -0.2, then -0.7, then -1.2, and stays there.
	/// </summary>
	public float secsToStart;
	// Wait for the final stage
	public float secsToEnd;
	// Wait until the last day for next scratch ticket
	public float secsToEndSession;
	// Wait until alow new players again
	public float secsToUIEnd;
	// Wait until alow continue stage button
	public float secsToLastContinue;

	public bool freeTicketAvalable;

	/// <summary>
	/// A completed event stays visible while the manager's sessions-since-last-cup-win count is at
	/// most this value.
	/// </summary>
	public int keepVisibleForSessions;

	public int attemptCount;

	/// <summary>
	/// Passed to the stage prize and reward lookups; a value of 0 or less falls back to the current
	/// user level.
	/// </summary>
	public int playerStartLevel;

	/// <summary>
	/// Written only through IsEndless. When true, a completed event stays visible and earlier
	/// stages keep their prizes in StageHasAnyPrize.
	/// </summary>
	private bool isEndless;


	/// <summary>
	/// wasPlayingInLastSession starts equal to isPlaying, so the first UpdateTimers does not see a
	/// playing-state change.
	/// </summary>
	public ActiveEventState(int eventId, bool isPlaying, int stageId, uint lifesRemaining, float secsToComingSoon, float secsToStart,
		float secsToEnd, float secsToEndSession, float secsToUIEnd, float secsToLastContinue, bool freeTicketAvalable,
		List<int> allowedTierIds, int customFee, int customPrize, int maxStageReached, int lastStageReached, int attemptCount, List<int> rewardCollectedCounters, int playerStartLevel)
	{
		this.thisEventId = eventId;

		this.wasPlayingInLastSession = isPlaying;
		this.isPlaying = isPlaying;

		this.currentProgress = new ActiveEventProgress(stageId, lifesRemaining, rewardCollectedCounters);
		// With no snapshot, ShouldShowProgress reports false until SetData brings different
		// progress.
		this.previousProgress = null;

		this.secsToComingSoon = secsToComingSoon;
		this.secsToStart = secsToStart;
		this.secsToEnd = secsToEnd;
		this.secsToEndSession = secsToEndSession;
		this.secsToUIEnd = secsToUIEnd;
		this.secsToLastContinue = secsToLastContinue;

		this.freeTicketAvalable = freeTicketAvalable;
		this.allowedTierIds = allowedTierIds;

		this.customFee = customFee;
		this.customPrize = customPrize;

		this.maxStageReached = maxStageReached;
		this.lastStageReached = lastStageReached;

		keepVisibleForSessions = 3;

		wasCompletedInLastSession = null;

		this.attemptCount = attemptCount;

		// For example, a server value of 0 stores the player's current level instead.
		this.playerStartLevel = playerStartLevel <= 0 ? PlayerData.Instance.userData.level : playerStartLevel;
	}


	public event EventHandler OnEventStateUpdated;
	public event EventHandler OnEventEnd;
	public void SetData(bool isPlaying, int stageId, uint lifesRemaining, bool freeTicketAvalable,
		List<int> allowedTierIds, int customFee, int customPrize, int maxStageReached, int lastStageReached, int attemptCount, List<int> rewardCollectedCounters, int playerStartLevel)
	{
		// Latches to true: once the player has been playing, later updates keep it true until
		// ResetWasPlayingState clears it.
		this.wasPlayingInLastSession = this.isPlaying || this.wasPlayingInLastSession;
		this.isPlaying = isPlaying;

		if (this.currentProgress != null) {
			if (!this.currentProgress.Is(stageId, lifesRemaining, rewardCollectedCounters)) {
				// The snapshot is taken before currentProgress is changed in place, so
				// previousProgress keeps the old values.
				this.previousProgress = new ActiveEventProgress(this.currentProgress);
				this.currentProgress.SetData(stageId, lifesRemaining, rewardCollectedCounters);
				// A higher stage id reports a won match, and otherwise fewer lives reports a lost
				// one. Stage 3 to 4 is a win, and lives 3 to 2 on the same stage is a loss. A
				// change only to reward counters reports nothing.
				if (previousProgress.currentStageId < stageId) {
					SoccerAnalyticsEvents.Instance.OnCupEventMatchFinished(true);
				}
				else if (previousProgress.lifesRemaining > lifesRemaining) {
					SoccerAnalyticsEvents.Instance.OnCupEventMatchFinished(false);
				}
			}
		}
		else {
			this.currentProgress = new ActiveEventProgress(stageId, lifesRemaining, rewardCollectedCounters);
			this.previousProgress = null;
		}

		this.customFee = customFee;
		this.customPrize = customPrize;
		this.allowedTierIds = allowedTierIds;
		string info = " ";
		foreach (var item in rewardCollectedCounters) {
			info += item + " ";
		}
		this.freeTicketAvalable = freeTicketAvalable;

	    this.maxStageReached = maxStageReached;
	    this.lastStageReached = lastStageReached;

	    this.attemptCount = attemptCount;
		this.playerStartLevel = playerStartLevel <= 0 ? PlayerData.Instance.userData.level : playerStartLevel;

		// On the transition into completion, the sessions-since-cup counter is reset to 0, which
		// keeps the event shown for the next keepVisibleForSessions sessions.
		if(this.wasCompletedInLastSession != null && !this.wasCompletedInLastSession.Value && IsCompleted()) {
			this.wasCompletedInLastSession = true;
			Manager<SpecialEventsManager>.Get().SetSessionsFromLastCupWinning(0);
		}
	}

	/// <summary>
	/// Replaces every countdown and notifies listeners each time. Unlike UpdateTimers, it never
	/// asks the server for status.
	/// </summary>
	public void SetTimers(float secsToComingSoon, float secsToStart, float secsToEnd, float secsToEndSession, float secsToUIEnd, float secsToLastContinue) {
	    float initSecsToStart = this.secsToStart;
        float initSecsToEnd = this.secsToEnd;
	    float initSecsEndSession = this.secsToEndSession;
        
	    this.secsToComingSoon=secsToComingSoon;
        this.secsToStart = secsToStart;
		this.secsToEnd = secsToEnd;
		this.secsToEndSession = secsToEndSession;
		this.secsToUIEnd = secsToUIEnd;
		this.secsToLastContinue = secsToLastContinue;
        
        if(OnEventStateUpdated != null) {
			OnEventStateUpdated.Invoke(this, null);
		}
	}

    /// <summary>
    /// Takes the seconds elapsed since the last call. It compares each timer before and after the
    /// decrement, so each crossing is acted on only in the tick where it happens.
    /// </summary>
    public void UpdateTimers(float deltaTime)
    {
	    float prevSecsToStart = this.secsToStart;
	    float prevSecsEndSession = this.secsToEndSession;
	    float prevSecsToLastContinue = this.secsToLastContinue;
	    float prevSecsUIEnd = this.secsToUIEnd;
	    // Visibility is captured before the decrement, so a tick that makes the event invisible
	    // still handles the crossing that caused it.
	    bool prevSecsVisible = IsVisible();

	    if (this.secsToComingSoon > -1f) {
		    this.secsToComingSoon -= deltaTime;
	    }
	    if (this.secsToStart > -1f) {
            this.secsToStart -= deltaTime;
        }
        if(this.secsToEnd > -1f) {
	        this.secsToEnd -= deltaTime;
        }
        if(this.secsToEndSession > -1f) {
	        this.secsToEndSession -= deltaTime;
        }
	    if (this.secsToUIEnd > -1f) {
		    this.secsToUIEnd-=deltaTime;
	    }
	    if (this.secsToLastContinue > -1f) {
		    this.secsToLastContinue-=deltaTime;
	    }

	    if (IsVisible() || prevSecsVisible) {
		    // A start crossing, or a session ending while not playing, takes priority. It records
		    // this state as the manager's pendingActiveEvent and then requests special-event
		    // status.
		    if ((prevSecsToStart >= 0f && this.secsToStart < 0f)
		        || (prevSecsEndSession > 0f && this.secsToEndSession <= 0f && !isPlaying)
		       ) {
			    Manager<SpecialEventsManager>.Get().pendingActiveEvent = this;
			    ServerConnection.Instance.SpecialEventStatusRequest();
		    } else if (this.wasPlayingInLastSession != this.isPlaying
		               || (prevSecsEndSession > 0f && this.secsToEndSession <= 0f && this.isPlaying)
		               || (prevSecsUIEnd > 0f && this.secsToUIEnd <= 0f)
		               || (prevSecsToLastContinue > 0f && this.secsToLastContinue <= 0f)
		              ) {
			    // Reached for a playing-flag mismatch, a session ending while playing, the UI
			    // window closing, or the last-continue window closing.
			    if (OnEventStateUpdated != null) {
				    OnEventStateUpdated.Invoke(this, null);
			    }

			    // Expiry of the last-continue window also asks the server for status. Otherwise a
			    // newly started play is latched, so the mismatch condition above does not fire
			    // again on later ticks.
			    if (prevSecsToLastContinue > 0f && this.secsToLastContinue <= 0f) {
				    Manager<SpecialEventsManager>.Get().pendingActiveEvent = this;
				    ServerConnection.Instance.SpecialEventStatusRequest();
			    } else if (isPlaying && !wasPlayingInLastSession) {
				    this.wasPlayingInLastSession = true;
			    }
		    }
	    }
	}

	public void SetCupReward(List<BagsProduct> reward){
		this.lastCupReward = reward;
	}

	public List<BagsProduct> GetLastCupReward(){
		return this.lastCupReward;
	}

	public bool IsNotificable()
	{
	    // True only while the start is still ahead.
	    return secsToStart > 0f;
	}

	public bool IsEndless {
		get {
			return isEndless;
		}

		set {
			isEndless = value;
		}
	}

	public bool HasFixedLenth
	{
		get
		{
			// Without an event description the state is treated as open-ended.
			if(thisEvent == null) {
				return false;
			}

			return thisEvent.hasFixedLength;
		}
	}

	public bool IsVisible() {
	    // The event must be past coming-soon, still inside the last-continue window, and not
	    // hidden after completion. It must also be either before the start, inside the session, or
	    // an open-ended event the player has joined.
	    return this.secsToComingSoon < 0f && (this.secsToStart >= 0f
	                                          || this.secsToEndSession > 0f
				                       || (!this.HasFixedLenth && (isPlaying || wasPlayingInLastSession))
				                       ) && this.secsToLastContinue > 0f
				                         && this.ShouldBeShownEvenIfCompleted();
	}

	public bool IsInComingSoonState()
	{
	    return this.secsToComingSoon < 0f && this.secsToStart >= 0f;
	}
	
	public bool IsInOngoingState(bool forUI = false)
    {
	    // For fixed-length events the UI uses its own end timer instead of the session timer.
	    if (forUI && this.HasFixedLenth) {
		    return this.secsToStart < 0f && this.secsToUIEnd > 0f;
	    } else {
		    return this.secsToStart < 0f && (this.secsToEndSession > 0f
		                       || (!this.HasFixedLenth && (isPlaying || wasPlayingInLastSession)));
	    }
    }

	public bool IsInUIEndedState() {
		// The UI window of a fixed-length event has closed while its session is still running.
		return this.HasFixedLenth && secsToStart < 0f && secsToUIEnd <= 0f && secsToEndSession > 0;
	}

	public bool IsInLastChanceState() {
		// The session has ended, but the open-ended event still counts for a player who has been
		// in it.
		return this.secsToStart < 0f && this.secsToEndSession <= 0f && (!this.HasFixedLenth && ((isPlaying || wasPlayingInLastSession)));
	}

	public bool IsPlaying()
	{
	    return this.isPlaying;
	}

    public bool WasPlayingBefore()
    {
        return this.wasPlayingInLastSession;
    }

    public void ResetWasPlayingState()
    {
        this.wasPlayingInLastSession = false;
    }

	public bool IsCompleted() {
		// A stage id of 0 or less means no stage has been reached yet.
		if(currentProgress == null || currentProgress.currentStageId <= 0) {
			return false;
		}

		var currentStage = thisEvent.GetStageById(currentProgress.currentStageId);
		if(currentStage == null) {//future proof, stage not found, not completed
			return false;
		}

		// Completion means being on the stage whose position equals the stage count; with 5
		// stages, that is the stage at position 5.
		return (currentStage.stagePosition == thisEvent.stages.Count);
	}

	public bool ShouldBeShownEvenIfCompleted() {
		if(IsCompleted()) {
			// A completed event stays shown for a few sessions after the last cup win, or
			// indefinitely when endless.
			return Manager<SpecialEventsManager>.Get().GetSessionsFromLastCupWinning() <= keepVisibleForSessions || IsEndless;
		}

		return true;
	}

	public bool CanContinue()
	{
		// The start and end have both passed, but the last-continue timer has not yet gone
		// negative.
		return secsToStart < 0f && secsToEnd < 0f && secsToLastContinue >= 0f;
	}

    public bool ShouldShowProgress()
    {
	    // Depends on ActiveEventProgress.Equals to tell whether anything changed since the
	    // snapshot.
	    return previousProgress != null && !previousProgress.Equals(currentProgress);
    }

	/// <summary>
	/// Hands out the old and new progress, then replaces previousProgress with a copy of the
	/// current progress. After this, the start state matches the current values until SetData
	/// brings a change.
	/// </summary>
	public void GetProgressToAnimate(out ActiveEventProgress startProgressState, out ActiveEventProgress endProgressState) {
		startProgressState = previousProgress;
		endProgressState = currentProgress;

		if(previousProgress == null) {
			previousProgress = new ActiveEventProgress(currentProgress);
		} else {
			previousProgress = new ActiveEventProgress(currentProgress);
		}
	}

	public override string ToString()
	{
		StringBuilder sb = new StringBuilder();
		sb.Append("This Event -> ");
		// Throws if thisEvent has not been assigned.
		sb.Append(thisEvent.ToString());
		sb.Append("; ");

		if(currentProgress != null) {
			sb.Append("current progress -> lv=");
			sb.Append(currentProgress.currentStageId);
			sb.Append(", lifes=");
			sb.Append(currentProgress.lifesRemaining);
			sb.Append("; ");
		} else {
			sb.Append("NO PROGRESS; ");
		}

		if(IsInComingSoonState()) {
			sb.Append("COMING SOON! ");
			sb.Append(secsToStart);
		}
		else if(IsInOngoingState()) {
			sb.Append("ONGOING");
			sb.Append(secsToEndSession);
		}

		if(IsPlaying())
		{
			sb.Append(" -- user playing now!");
		}

		return sb.ToString();
	}


	#region SHOW DATA
	private bool StageHasAnyPrizeForIniti(int stagePosition){
		// Uses the fixed arguments 0 and 10 instead of the player's counter and level, so the
		// answer depends only on the stage definition. It decides which stages own a slot in
		// rewardCollectedCounters.
		return this.thisEvent.GetStageByPosition(stagePosition).HasAnyPrize(0, 10);
	}

	public bool StageHasAnyPrize(int stagePosition, bool usePrev = false){
		// Stages placed before the furthest stage reached report no prize unless the event is
		// endless. For example, if maxStageReached resolves to position 4, position 2 returns
		// false.
		if(maxStageReached > 0 && stagePosition < this.thisEvent.GetStageById(maxStageReached).stagePosition && !IsEndless) {
			return false;
		}

		return this.thisEvent.GetStageByPosition(stagePosition).HasAnyPrize(GetCounterForStagePosition(stagePosition, usePrev), playerStartLevel);
	}

    public bool ShouldReceiveCup(int stagePosition, bool usePrev = false)
    {
	    // A cup is due only for a prize stage whose collected counter is still 0.
	    return StageHasAnyPrize(stagePosition, usePrev) && GetCounterForStagePosition(stagePosition, usePrev) == 0;
    }

	public List<SpecialEventReward> GetRewards(int stagePosition, bool usePrev = false){
		return this.thisEvent.GetStageByPosition(stagePosition).GetRewards(GetCounterForStagePosition(stagePosition, usePrev), playerStartLevel);
	}

	#endregion SHOW DATA

	public void FireOnEventEnd() {
		if(OnEventEnd != null) {
			OnEventEnd.Invoke(this, null);
		}
	}

	public int MaxStageReached(){
		return maxStageReached;
	}

	/// <summary>
	/// Returns -1 when there is no event or the stage has no prize. Otherwise the counter index is
	/// the number of earlier positions, counted from 0, that have prizes. If positions 1 and 3 have
	/// prizes, position 3 reads index 1.
	/// </summary>
	private int GetCounterForStagePosition(int stagePosition, bool usePrev){
		if (object.ReferenceEquals(null, this.thisEvent)){
			return -1;
		}

		if (!StageHasAnyPrizeForIniti(stagePosition)){
			return -1;
		}

		int counterIndex = 0;
		for (int i = 0; i < stagePosition; i++){
			if (StageHasAnyPrizeForIniti(i)){
				counterIndex++;
			}
		}

		// When usePrev is true, previousProgress must be non-null.
		int result = usePrev ? previousProgress.rewardCollectedCounters[counterIndex] : currentProgress.rewardCollectedCounters[counterIndex];
		return result;
	}
}
