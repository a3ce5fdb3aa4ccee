/*
 * Resolves a screen DPI value, preferring the editor override on the live instance, then Unity's
 * Screen.dpi, then a fixed platform default when Screen.dpi reports zero. The component sets
 * itself as the static Instance in Awake and clears it in OnDestroy, so the override applies only
 * while an instance exists and only in the editor.
 */
using UnityEngine;

[ExecuteInEditMode]
public class DpiManager : MonoBehaviour {
    public const float BaseDPI = 326;
    [HideInInspector, SerializeField] private int editorDPIOverride = 0;
    
    /// <summary>
    /// The most recently awakened instance wins, and ExecuteInEditMode makes Awake run in the
    /// editor as well.
    /// </summary>
    public static DpiManager Instance { get; private set; }
    
    public static float DPI {
        get {
            float dpi = 0f;
            if (Application.isEditor && Instance != null) {
                dpi = Instance.EditorDPIOverride;
            }

            // A zero override counts as unset and falls through to the real screen value; e.g.
            // override 0 on a desktop where Screen.dpi is 0 yields 96.
            if (dpi == 0) {
                dpi = Screen.dpi;
                if (dpi == 0) {
                    var platform = Application.platform;
                    switch (platform) {
                        case RuntimePlatform.Android:
                        case RuntimePlatform.IPhonePlayer:
                            dpi = 163;
                            break;
                        default:
                            dpi = 96;
                            break;
                    }
                }
            }

            return dpi;
        }
    }

    public int EditorDPIOverride {
        get { return this.editorDPIOverride; }
        set {
            if (value == this.editorDPIOverride) {
                return;
            }

            this.editorDPIOverride = value;
        }
    }

    void Awake() {
        Instance = this;
    }

    private void OnDestroy() {
        Instance = null;
    }
}
