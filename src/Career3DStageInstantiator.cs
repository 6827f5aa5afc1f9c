using System.Collections.Generic;
using UnityEngine;

public class Career3DStageInstantiator : MonoBehaviour
{
    public Career3DStageInstance stagePrefab;
    public GameObject careerCamera;

    private readonly Dictionary<int, Career3DStageInstance> instances = new Dictionary<int, Career3DStageInstance>();
    private readonly HashSet<int> configured = new HashSet<int>();

    public Career3DStageInstance GetInstance(int stageId)
    {
        Career3DStageInstance instance;
        if (configured.Contains(stageId) && instances.TryGetValue(stageId, out instance))
            return instance;
        return null;
    }

    public bool IsConfigured(int stageId)
    {
        return configured.Contains(stageId);
    }

    public Career3DStageInstance GetOrCreate(int stageId)
    {
        Career3DStageInstance instance;
        if (!instances.TryGetValue(stageId, out instance))
        {
            instance = Instantiate(stagePrefab, transform);
            instance.name = "Stage" + stageId;
            instance.gameObject.SetActive(false);
            instances.Add(stageId, instance);
        }
        return instance;
    }

    public void Setup(CareerStageData stageData, Transform placeholder, bool isCurrent, bool fakeNotPlayable)
    {
        Career3DStageInstance instance = GetOrCreate(stageData.ID);
        if (placeholder != null)
        {
            instance.transform.position = placeholder.position;
            instance.transform.rotation = placeholder.rotation;
        }
        instance.gameObject.SetActive(true);
        instance.Setup(stageData, isCurrent, fakeNotPlayable, careerCamera);
        if (instance.prizeItemIngame != null)
        {
            instance.prizeItemIngame.gameObject.SetActive(stageData.specialPrizeType != CareerManager.CareerPrizeTypes.none && stageData.stars <= 0);
        }
        configured.Add(stageData.ID);
    }

    public void FillInFrameDelayer(FrameDelayer frameDelayer)
    {
        FrameDelayedObjectActivationRequest request = new FrameDelayedObjectActivationRequest();
        request.ObjectsToBeActivated = new List<GameObject>();
        foreach (int stageId in CareerManager.Instance.StagesData.Keys)
        {
            request.ObjectsToBeActivated.Add(GetOrCreate(stageId).gameObject);
        }
        frameDelayer.AddRequest(request);
    }

    public void RefreshFriends()
    {
        foreach (int stageId in configured)
        {
            instances[stageId].SetupFriends();
        }
    }

    public void Destroy()
    {
        foreach (Career3DStageInstance instance in instances.Values)
        {
            if (instance != null)
                Destroy(instance.gameObject);
        }
        instances.Clear();
        configured.Clear();
    }
}
