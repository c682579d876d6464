#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

#endregion

//A TaskList is a class that basically holds a bunch of Tasks
//It also clears out the Tasks when they are finished.

// This is used when you want to process a list of coroutines as a group.
// Instead of trying to manage each one directly, you can stuff each into a
// new TaskList, and then wait for the list to finish.

public class TaskList
{
    public delegate void TaskFinished(TaskList taskList, Task task);

    public delegate void TaskListFinished(TaskList taskList);

    private int InternalCount;
    private bool YieldFrameBeforeFinishing = true;

    //This is used to delay the frame before executing the next order of _Tasklist
    //by default it is true
    private bool YieldTimeBeforeFinishing;
    private float WaitForTimeBeforeFinishing;

    //HashSet of all the tasks awaiting completion
    private HashSet<Task> allBusyTasks = new HashSet<Task>();

    /// <summary>
    /// By default, OnFinished is raised at the end of the frame after the last task finishes.
    /// </summary>
    public TaskList(bool WaitFrameForFinishing = true)
    {
        YieldFrameBeforeFinishing = WaitFrameForFinishing;
    }

    /* This is used when the tasklist needs to wait for a period of seconds
	 * before executing the next order of _Tasklist
    */

    public TaskList(float WaitForTime)
    {
        // A timed delay replaces the end-of-frame wait.
        YieldFrameBeforeFinishing = true;
        YieldTimeBeforeFinishing = true;
        WaitForTimeBeforeFinishing = WaitForTime;
    }

    // Call the TaskFinished whenever a task has finished in the tasklist
    // returns:
    //   The Task that just finished
    public event TaskFinished OnFinishedTask;

    // Call the TaskListFinished whenever all the task in the tasklist has finished
    // It's guaranteed to be called after all the above TaskFinished events
    // returns:
    //   The TaskList that just finished
    public event TaskListFinished OnFinished;

    // Adds the Task into the HashSet and subscribes Unsubscribe to the task's OnFinished event
    public void Subscribe(Task task)
    {
        // The HashSet prevents a task from being counted twice when it is subscribed again.
        if (allBusyTasks.Add(task))
        {
            InternalCount++;
            task.OnFinished += Unsubscribe;
        }
    }

    // Removes a finished task from the list
    private void Unsubscribe(Task task, bool manual)
    {
        // The Contains guard keeps the count from going below zero if a task finishes more than
        // once.
        if (allBusyTasks.Contains(task))
        {
            InternalCount--;
            allBusyTasks.Remove(task);
            if (OnFinishedTask != null)
            {
                OnFinishedTask(this, task);
            }
            if (InternalCount == 0)
            {
                // The list finishes only through a coroutine, so the delay can run before
                // OnFinished.
                Task.StartCoroutine(FinishedTask());
            }
        }
    }

    private IEnumerator FinishedTask()
    {
        // This is checked again because tasks subscribed after the coroutine started would still
        // raise the count above zero.
        if (InternalCount == 0)
        {
            if (YieldFrameBeforeFinishing)
            {
                if (YieldTimeBeforeFinishing)
                {
                    yield return new WaitForSeconds(WaitForTimeBeforeFinishing);
                }
                else
                {
                    yield return new WaitForEndOfFrame();
                }
            }
            if (OnFinished != null)
            {
                OnFinished(this);
            }
        }
    }
}

// Two class are defined here:
// 
// Task holds an IEnumerator object, which is iterated over until the IEnumerator
// is done.  At that point, Task raises its OnFinished event.  Task automatically
// starts the iterating process, so you don't have to start the task manually.
//
// TaskList is a class that holds a bunch of Tasks, and tracks how far they've come,
// and will raise its own event when all the Tasks it holds are finished.

public class Task
{
    public delegate void FinishedHandler(Task task, bool manual);

    [Obfuscation(Feature = "renaming")] private IEnumerator coroutine;
    private bool running;
    private bool paused;
    private bool stopped;

    //whether the task has been executed already or not
    private bool executed;

    public event FinishedHandler OnFinished;

    // Creates a Task out of a given IENumerator, and by default
    // starts iterating on it immediately.
    //
    //  c - the IEnumerator to iterate over
    //  autoStart - (optional) whether to immediately start processing
    //              default: True

    public Task(IEnumerator c, bool autoStart = true)
    {
        coroutine = c;
        if (autoStart) Start();
    }

    //To check if the Task is running
    public bool Running
    {
        get { return running; }
    }

    //To check if the Tasks are paused or not
    public bool Paused
    {
        get { return paused; }
    }

    //To check if the task has finished or not
    public bool Finished
    {
        get { return executed; }
    }

    //Start coroutines on a static basis
    public static void StartCoroutine(IEnumerator c)
    {
        TaskContainer.Instance.StartCoroutine(c);
    }

    // Pauses the Task
    public void Pause()
    {
        paused = true;
    }

    // Resume the Task. Vice versa by above function
    public void Unpause()
    {
        paused = false;
    }

    // A function to manually start coroutines...only when needed
    public bool Start()
    {
        //if it has already executed than return false and dont do anything
        if (executed) return false;
        //Set Running to true
        running = true;
        TaskContainer.Instance.StartCoroutine(InternalWrapper());
        return true;
    }

    // Once the Task has been stopped, it cannot be called again
    public void Stop()
    {
        stopped = true;
        running = false;
    }

    [Obfuscation(Feature = "renaming")]
    private IEnumerator InternalWrapper()
    {
        // Waits one frame first, so callers can subscribe to OnFinished after the constructor
        // starts the task.
        yield return null;
        IEnumerator e = coroutine;
        while (running)
        {
            //If the Task is paused, delay by a frame and continue doing the same thing
            if (paused)
            {
                yield return null;
            }
                //or process the next step
            else
            {
                // A null enumerator finishes the task on its first step.
                if ((e != null) && e.MoveNext())
                {
                    yield return e.Current;
                }
                    //If no action, we must be finished and can turn off running
                else
                {
                    running = false;
                }
            }
        }
        //At the end of the action
        //Set its state to executed
        executed = true;
        //To relay the message that the task is finished
        if (OnFinished != null) OnFinished(this, stopped);
    }

    [Obfuscation(Feature = "renaming", ApplyToMembers = false)]
    private class TaskContainer : MonoBehaviour
    {
        private static TaskContainer singleton;

        //Creating a single static instance of TaskContainer to invoke 
        public static TaskContainer Instance
        {
            // The container is created lazily on first use and lasts across scene loads.
            get
            {
                if (singleton == null)
                {
                    GameObject go = new GameObject("Task Container");
                    singleton = go.AddComponent<TaskContainer>();
                    //So that the Task Container will not be destroyed when the scene loads another one
                    DontDestroyOnLoad(go);
                }
                return singleton;
            }
        }
    }
}
