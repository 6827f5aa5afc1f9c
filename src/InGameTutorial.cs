/*
 * Base for tutorials that run inside gameplay. It lazily caches the gameplay manager and its
 * shared state data, and marks that data as practice, so subclasses can use the data field.
 */
using UnityEngine;
using Soccer;
using Soccer.Goalkeeper;
using Soccer.Player;

public abstract class InGameTutorial : TutorialState {
	
    protected GameplayManager.StateData data;
	protected GameplayManager gameplayManager;

	protected bool initialized;

    protected InGameTutorial() : base() {
    }

    public void Start() {
        // The initialized flag makes repeated calls harmless. DisableUnNeededObjects calls
        // Initialize too, so it works even before Start has run.
        if (!initialized) {
            Initialize();
        }
    }

    public void Initialize() {
        gameplayManager = Manager<GameplayManager>.Get();
        data = gameplayManager.GetStateData();
        data.isPractice = true;
        initialized = true;
    }

    public void DisableUnNeededObjects()
    {
        if (!initialized) {
            Initialize();
        }

        // Deactivates both goalkeepers, both strikers and both balls; a caller then re-enables
        // only what it needs.
        data.goalkeeper.GKGraphics.gameObject.SetActive(false);
        data.otherGoalkeeper.GKGraphics.gameObject.SetActive(false);

        data.otherPlayerShots.striker.gameObject.SetActive(false);
        data.playerShots.striker.gameObject.SetActive(false);

        data.otherBallPhysics.gameObject.SetActive(false);
        data.ballPhysics.gameObject.SetActive(false);
    }
}
