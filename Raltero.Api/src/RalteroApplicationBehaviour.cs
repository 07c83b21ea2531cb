/*
 * Connects Unity's engine callbacks to the Raltero application. Coroutine requests run on this
 * component, and pause and resume go to ApplicationStateChanged listeners and are then reported as
 * analytics. The Escape key becomes a hardware back event, and quitting calls ApplicationExit.
 */
using System;
using UnityEngine;

namespace Raltero.Api
{
    public class RalteroApplicationBehaviour : MonoBehaviour, ICoroutineService
    {
        /// <summary>
        /// The name is ignored. The coroutine runs on this MonoBehaviour, so it stops if this
        /// component or its GameObject is destroyed.
        /// </summary>
        public void StartCoroutine(string name, System.Collections.IEnumerator coroutine)
        {
            StartCoroutine(coroutine);
        }

        /// <summary>
        /// Owner and name are both ignored, as in the other overload.
        /// </summary>
        public void StartCoroutine(string owner, string name, System.Collections.IEnumerator coroutine)
        {
            StartCoroutine(coroutine);
        }

        /// <summary>
        /// Backing delegate for the custom event accessors. OnApplicationPause reads it directly so
        /// it can call each listener separately.
        /// </summary>
        private EventHandler<ApplicationStateEventArgs> applicationStateChangedListeners;
        public event EventHandler<ApplicationStateEventArgs> ApplicationStateChanged
        {
            add { this.applicationStateChangedListeners += value; }
            remove { this.applicationStateChangedListeners -= value; }
        }

        /// <summary>
        /// Listeners run one at a time from a snapshot of the invocation list, so a listener that
        /// throws is logged as a warning and the rest still run. Analytics are sent whether or not
        /// anyone listens.
        /// </summary>
        private void OnApplicationPause(bool isPaused)
        {
            if (this.applicationStateChangedListeners != null)
            {
                var args = new object[] { this, new ApplicationStateEventArgs(isPaused ? ApplicationState.Paused : ApplicationState.Active) };
                Delegate[] invokers;
                lock (this.applicationStateChangedListeners)
                {
                    invokers = this.applicationStateChangedListeners.GetInvocationList();
                }

                foreach (Delegate invoker in invokers)
                {
                    try
                    {
                        invoker.DynamicInvoke(args);
                    }
                    catch (Exception ex)
                    {
                        RalteroApplication.LogWarning("Event Listener Exception: " + ex.ToString());
                    }
                }
            }

            if (isPaused)
            {
                RalteroApplication.Instance.SendAnalyticsEvent(new PauseAnalytic(PauseResumeReason.User));
            }
            else
            {
                RalteroApplication.Instance.SendAnalyticsEvent(new ResumeAnalytic(PauseResumeReason.User));
            }
        }

        void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                RalteroApplication.Instance.SendHardwareBackEvent();
            }
        }

        void OnApplicationQuit()
        {
            // Skipped when the application instance is already gone.
            if (RalteroApplication.Instance != null)
            {
                RalteroApplication.Instance.ApplicationExit();
            }
        }
    }
}
