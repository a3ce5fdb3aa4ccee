/*
 * Queues Facebook app events until both SDK initialization and config loading have completed, then
 * runs the queue in order and executes later calls immediately. Init subscribes to both signals;
 * each handler unsubscribes itself and sets its flag, and OnFullInit flushes only once both flags
 * are set. ActivateApp is queued from Init itself and does nothing off mobile platforms.
 */
using System;
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;

public class FbEvents {
    private static FbEvents instance = new FbEvents();

    public static FbEvents Instance {
        get {
            return FbEvents.instance;
        }
    }
    
    private bool isConfigLoaded;
    private bool isFbInitComplete;
    private bool isFullInitComplete;
    private List<Action> queuedActions = new List<Action>();
    
    public void Init() {
        this.ActivateApp();
        ConfigAndDateLoader.Instance.Loaded += this.OnConfigLoaded;
        FbLogin.Instance.InitCompleted += this.OnFbInitCompleted;
    }

    private void OnFbInitCompleted() {
        FbLogin.Instance.InitCompleted -= this.OnFbInitCompleted;
        // The flag guard makes a repeated callback harmless, and OnFullInit checks both flags
        // before flushing.
        if (!this.isFbInitComplete) {
            this.isFbInitComplete = true;
            this.OnFullInit();
        }
    }

    private void OnConfigLoaded() {
        ConfigAndDateLoader.Instance.Loaded -= this.OnConfigLoaded;
        if (!this.isConfigLoaded) {
            this.isConfigLoaded = true;
            this.OnFullInit();
        }
    }

    private void OnFullInit() {
        if (!this.isFullInitComplete && this.isFbInitComplete && this.isConfigLoaded) {
            isFullInitComplete = true;
            foreach (var action in this.queuedActions) {
                action.Invoke();
            }
            // The queue is dropped after flushing. ExecuteWhenInited no longer touches it, because
            // isFullInitComplete is already true.
            this.queuedActions = null;
        }
    }

    private void OnHideUnity(bool isUnityShown) {
    }
    
    private void ExecuteWhenInited(Action action) {
        if (this.isFullInitComplete) {
            action();
        } else {
            queuedActions.Add(action);
        }
    }

    public void ActivateApp() {
        if (!Application.isMobilePlatform) {
            return;
        }
        
        this.ExecuteWhenInited(() => {
            Debug.Log("FbEvents.ActivateApp");
            FB.ActivateApp();
        });
    }

    public void LogEvent(string name, Dictionary<string, object> parameters) {
        this.ExecuteWhenInited(() => {
            FB.LogAppEvent(name, null, parameters);
        });
    }
}
