/*
 * Shows or hides the content under a tracked target as its tracking state changes. Start finds the
 * TrackableBehaviour on the same object and registers this handler with it, so later state changes
 * arrive through OnTrackableStateChanged. That callback sorts each status into found or lost. Each
 * path switches every Renderer, Collider and WireframeBehaviour in the hierarchy on or off, then
 * logs the trackable's name.
 */
using UnityEngine;

// ReSharper disable once CheckNamespace
namespace Vuforia
{
    public class WireframeTrackableEventHandler : MonoBehaviour,
    ITrackableEventHandler
    {
        #region PRIVATE_MEMBER_VARIABLES
 
        /// <summary>
        /// Set in Start; it stays null when the object has no TrackableBehaviour.
        /// </summary>
        private TrackableBehaviour mTrackableBehaviour;
 
        #endregion // PRIVATE_MEMBER_VARIABLES
     
     
     
        #region UNTIY_MONOBEHAVIOUR_METHODS
     
        void Start()
        {
            mTrackableBehaviour = GetComponent<TrackableBehaviour>();
            if (mTrackableBehaviour)
            {
                // Only this registration makes OnTrackableStateChanged fire; without a
                // TrackableBehaviour, nothing in this class registers the handler, and the content
                // keeps its authored state.
                mTrackableBehaviour.RegisterTrackableEventHandler(this);
            }
        }

        #endregion // UNTIY_MONOBEHAVIOUR_METHODS
     
     
     
        #region PUBLIC_METHODS
 
        /// <summary>
        /// Implementation of the ITrackableEventHandler function called when the
        /// tracking state changes.
        /// </summary>
        public void OnTrackableStateChanged(
            TrackableBehaviour.Status previousStatus,
            TrackableBehaviour.Status newStatus)
        {
            // Only DETECTED and TRACKED count as visible; every other status hides the content.
            if (newStatus == TrackableBehaviour.Status.DETECTED ||
                newStatus == TrackableBehaviour.Status.TRACKED)
            {
                OnTrackingFound();
            }
            else
            {
                OnTrackingLost();
            }
        }
 
        #endregion // PUBLIC_METHODS
 
 
 
        #region PRIVATE_METHODS
 
 
        private void OnTrackingFound()
        {
            // Passing true also collects components on inactive children and on this object
            // itself, so all of them are toggled whatever their active state.
            var rendererComponents = GetComponentsInChildren<Renderer>(true);
            var colliderComponents = GetComponentsInChildren<Collider>(true);
            var wireframeBehaviours = GetComponentsInChildren<WireframeBehaviour>(true);
     
            // Enable rendering:
            foreach (var component in rendererComponents)
                component.enabled = true;
     
            // Enable colliders:
            foreach (var component in colliderComponents)
                component.enabled = true;

            foreach (var component in wireframeBehaviours)
                component.enabled = true;
     
            Debug.Log("Trackable " + mTrackableBehaviour.TrackableName + " found");
        }
 
 
        private void OnTrackingLost()
        {
            // Mirrors OnTrackingFound: the same three component sets are gathered, and here all of
            // them are disabled.
            var rendererComponents = GetComponentsInChildren<Renderer>(true);
            var colliderComponents = GetComponentsInChildren<Collider>(true);
            var wireframeBehaviours = GetComponentsInChildren<WireframeBehaviour>(true);
     
            // Disable rendering:
            foreach (var component in rendererComponents)
                component.enabled = false;
     
            // Disable colliders:
            foreach (var component in colliderComponents)
                component.enabled = false;

            foreach (var component in wireframeBehaviours)
                component.enabled = false;
     
            Debug.Log("Trackable " + mTrackableBehaviour.TrackableName + " lost");
        }
 
        #endregion // PRIVATE_METHODS
    }
}
