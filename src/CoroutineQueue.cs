using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs queued coroutines one after another on an owner; the loop ends when the queue is empty.
/// </summary>
public class CoroutineQueue
{
    private readonly MonoBehaviour owner;
    private readonly Queue<IEnumerator> actions = new Queue<IEnumerator>();

    public CoroutineQueue(MonoBehaviour owner)
    {
        this.owner = owner;
    }

    public void Run(IEnumerator action)
    {
        actions.Enqueue(action);
    }

    public void StartLoop()
    {
        owner.StartCoroutine(Process());
    }

    private IEnumerator Process()
    {
        while (actions.Count > 0)
            yield return owner.StartCoroutine(actions.Dequeue());
    }
}
