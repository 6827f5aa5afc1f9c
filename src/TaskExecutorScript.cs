using System.Collections.Generic;
using UnityEngine;

public class TaskExecutorScript : MonoBehaviour
{
    private readonly Queue<Task> tasks = new Queue<Task>();

    private readonly object queueLock = new object();

    public void ScheduleTask(Task task)
    {
        lock (queueLock)
        {
            tasks.Enqueue(task);
        }
    }

    public void ResetQueue()
    {
        lock (queueLock)
        {
            tasks.Clear();
        }
    }

    private void Update()
    {
        while (true)
        {
            Task task;
            lock (queueLock)
            {
                if (tasks.Count == 0)
                    return;
                task = tasks.Dequeue();
            }
            task();
        }
    }
}
