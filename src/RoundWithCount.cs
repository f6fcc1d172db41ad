/*
 * Spawns a marker from the Prefabs/Round resource and replays its Animator's "animation" state
 * whenever its on-screen status flips. Unless it is started instantly, it polls every 1–1.2 s by
 * projecting its position through the shared canvas camera. An optional timer plays "end" and
 * destroys the marker one second later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using AlvoRo;

public class RoundWithCount : MonoBehaviour {

    private Animator animator;
    public bool instantStart = true;

    [SerializeField]
    private Text textField;

    private RectTransform rect;

    public static UnityEngine.Object prefab;

    public static RoundWithCount CreateRound(Transform parent, Vector3 pos, float scale = 1f, bool instantStart = false) {

        // The prefab is loaded once and cached in the static field for every later call.
        if (prefab == null) prefab = Resources.Load("Prefabs/Round");

        GameObject roundObject = Instantiate(prefab as GameObject);
        roundObject.transform.SetParent(parent);
        roundObject.transform.localScale = Vector3.one * scale;
        roundObject.transform.localPosition = pos;
        RoundWithCount round = roundObject.GetComponent<RoundWithCount>();
        round.instantStart = instantStart;
        return round;
    }

    void Awake() {
        rect = gameObject.GetComponent<RectTransform>();
        rect.anchorMin = rect.anchorMax = Vector2.zero;
        textField = GetComponentInChildren<Text>();
        animator = GetComponent<Animator>();
    }

    void Start() {
        if (instantStart) visible = true;
        else
            StartCoroutine(checking());
    }

    IEnumerator checking() {
        // Each pass waits 1 to 1.2 s, then starts a fresh coroutine for the next check instead of
        // looping.
        yield return new WaitForSeconds(1 + Random.Range(0, 0.2f));
        if (SharedPanel.Canvas.worldCamera != null) {
            Vector3 p = SharedPanel.Canvas.worldCamera.WorldToScreenPoint(transform.position);
            // The edges count as visible: with a Screen.height of 1080, a y of 1080 is visible,
            // while 1081 or -1 is not.
            if (p.y < 0 || p.y > Screen.height)
                visible = false;
            else
            if (p.x < 0 || p.x > Screen.width)
                visible = false;
            else
                visible = true;
        }
        StartCoroutine(checking());
    }


    bool _visible = false;
    bool visible {
        get { return _visible; }
        set {
            // A change in either direction plays the same state; setting the current value again
            // does nothing.
            if (this._visible != value) animator.Play("animation");
            this._visible = value;
        }
    }

    public float autoDestroyTimer {
        set {
            // Zero cancels a pending close by killing the tweens targeted at this GameObject; any
            // other value schedules close after that many seconds.
            if (value == 0) {
                DOTween.Kill(gameObject);
                return;
            }
            DOVirtual.DelayedCall(value, close).SetTarget(gameObject);
        }
    }

    void close() {
        animator.Play("end");
        DOVirtual.DelayedCall(1, () => {
            Destroy(gameObject);
        });
    }

    public void SetText(string text) {
        textField.text = text;
    }

}
