/*
 * Recycles GameObjects through a queue. Initialize must run first to set the factory and prefill
 * the queue. Get reuses the oldest idle object or builds a new one, and Put detaches and
 * deactivates an object before queuing it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class GameObjectPool : ScriptableObject
{
    Queue<GameObject> pool;
    Func<GameObject> onInstantiate;

    public void Initialize(int size, Func<GameObject> func)
    {
        pool = new Queue<GameObject>();
        onInstantiate = func;

        for (int i = 0; i < size; i++)
        {
            Put(onInstantiate());
        }
    }

    public GameObject Get()
    {
        GameObject go;
        if (pool.Count > 0)
        {
            go = pool.Dequeue();
        }
        else
        {
            go = onInstantiate();
        }
        go.SetActive(true);
        return go;
    }

    public void Put(GameObject obj)
    {
        obj.transform.SetParent(null);
        obj.SetActive(false);
        pool.Enqueue(obj);
    }

    public void Clear()
    {
        while (pool.Count > 0)
        {
            GameObject obj = pool.Dequeue();
            // Only queued objects are destroyed; ones handed out stay alive.
            Destroy(obj);
        }
    }
}
