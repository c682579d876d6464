/*
 * Keeps a list of event components on child objects and runs all of them when Trigger is called.
 * Depending on behaviour, they run once after a delay, repeatedly at a fixed rate for a duration,
 * or over and over with a delay between runs. RecheckActions fills EventList from the children,
 * AddEvent creates a new child event of a chosen kind, and RemoveAction takes events out. FireTime
 * is the delay, or for Continuous the remaining duration.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using JALROTIA;

namespace JALROTIA
{
    public class EventSystem : MonoBehaviour
    {
        public enum EventTriggerBehaviour
        {
            Once,
            Continuous,
            Looped
        }

        // Let's add your new events here. (The List could be done with generics for extendability, but we want an inspector to show it easly)
        public List<ObjectEventBase> EventList;
        /// <summary>
        /// Ticks per second in Continuous mode; 30 runs the events every 1/30 s.
        /// </summary>
        public int FrameRate = 30;
        public bool bShowCountdown = true;
        /// <summary>
        /// Names for the new child objects, in the same index order as the cases in AddEvent.
        /// </summary>
        public string[] sEvents =
        {"EventSpawnParticle","EventSpawnSound","EventActivateTrap","EventPlayAnimation"};

        public float FireTime;

        private Object Instigator;
        public EventTriggerBehaviour behaviour;


        public void RecheckActions()
        {
            // The children are scanned only when the list is null; an existing list, even an empty
            // one, is kept. The foreach visits direct children only.
            if (EventList == null)
            {
                EventList = new List<ObjectEventBase>();

                // Some stupid way to check events 
                foreach (Transform child in transform)
                {
                    var child_ObjectEventBase = child.GetComponent<ObjectEventBase>();
                    if (child_ObjectEventBase != null)
                    {
                        EventList.Add(child_ObjectEventBase);
                    }
                }
            }
        }

        /// <summary>
        /// EventList must exist first, for example through RecheckActions. The index picks both the
        /// child's name from sEvents and the component added; each new event gets this object as
        /// its Parent and is appended. An index outside sEvents throws before anything is created.
        /// </summary>
        public void AddEvent(int index)
        {
            GameObject newEventGameObject = new GameObject(sEvents[index]);
            switch (index)
            {
                case 0:
                    //This method is not as modification prove as string, but should work much faster (there is the order in the enum)
                    newEventGameObject.transform.parent = transform;
                    EventSpawnParticle spawnParticle = newEventGameObject.AddComponent<EventSpawnParticle>();
                    spawnParticle.Parent = gameObject;
                    EventList.Add(spawnParticle);
                    break;

                case 1:
                    //This method is not as modification prove as string, but should work much faster (there is the order in the enum)
                    newEventGameObject.transform.parent = transform;
                    EventSpawnSound spawnSound = newEventGameObject.AddComponent<EventSpawnSound>();
                    spawnSound.Parent = gameObject;
                    EventList.Add(spawnSound);
                    break;

                case 2:
                    //This method is not as modification prove as string, but should work much faster (there is the order in the enum)
                    newEventGameObject.transform.parent = transform;
                    EventActivateTrap eventActivateTrap = newEventGameObject.AddComponent<EventActivateTrap>();
                    eventActivateTrap.Parent = gameObject;
                    EventList.Add(eventActivateTrap);
                    break;

                case 3: //JALROTIA Animation
                    newEventGameObject.transform.parent = transform;
                    EventPlayAnimation animationEvent = newEventGameObject.AddComponent<EventPlayAnimation>();
                    animationEvent.Parent = gameObject;
                    EventList.Add(animationEvent);
                    break;
            }
        }

        public ObjectEventBase GetEvent(int index = 0)
        {
            return EventList[index];
        }

        public void RemoveAction(ObjectEventBase action)
        {
            // An exact instance is removed. Otherwise every entry of the same runtime type is
            // removed, and --index rechecks the slot the next item moved into, so [A, B, A2] loses
            // both A entries when given another A.
            if (EventList.Contains(action))
            {
                EventList.Remove(action);
            }
            else
            {
                for (int index = 0; index < EventList.Count; ++index)
                {
                    if (action.GetType() == EventList[index].GetType())
                    {
                        EventList.RemoveAt(index);
                        --index;
                    }
                }
            }
        }

        public void Trigger(Object instigator)
        {
            // Each call starts a new coroutine without stopping earlier ones, and all of them read
            // the Instigator stored last.
            Instigator = instigator;

            switch (behaviour)
            {
                case EventTriggerBehaviour.Once:
                    StartCoroutine(DoAction());
                    break;
                case EventTriggerBehaviour.Continuous:
                    StartCoroutine(DoActionContinuous());
                    break;
                case EventTriggerBehaviour.Looped:
                    StartCoroutine(DoActionLooped());
                    break;

                default:
                    StartCoroutine(DoAction());
                    break;
            }
        }


        IEnumerator DoAction()
        {
			// Creates one countdown object for each trap event in the list, started with FireTime
			// and a point 4.5 units above this object.
			if (bShowCountdown == true)
			{
				foreach (ObjectEventBase action in EventList)
				{
					if (action.GetType() == typeof(EventActivateTrap))
					{
						GameObject gObj = new GameObject("GUICountdown");
			            GUICountDown GUICD = gObj.AddComponent<GUICountDown>();
			            GUICD.StartCountdown(FireTime, transform.position + Vector3.up * 4.5f, 0.1f);
					}
				}
			}
			
            yield return Yielders.Get(FireTime);

            foreach (ObjectEventBase action in EventList)
                action.Do(Instigator);
        }

        IEnumerator DoActionContinuous()
        {
            // FireTime itself is used up: with FireTime 1 and FrameRate 30 the events run about 30
            // times. A later Continuous Trigger then finds FireTime at or below zero and runs
            // nothing.
            float fFrameRate = 1f / FrameRate;
            WaitForSeconds wfs = Yielders.Get(fFrameRate);

            while (FireTime > 0)
            {
                foreach (ObjectEventBase action in EventList)
                    action.Do(Instigator);

                FireTime -= fFrameRate;
                yield return wfs;
            }
        }

        IEnumerator DoActionLooped()
        {
            yield return Yielders.Get(FireTime);

            foreach (ObjectEventBase action in EventList)
                action.Do(Instigator);

            // Starting a fresh copy of itself repeats the wait-and-fire cycle for as long as this
            // component can run coroutines.
            StartCoroutine(DoActionLooped());
        }
    }
}
