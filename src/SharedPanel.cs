/*
 * Holds the money bars and the arsenal button for the whole scene and is found lazily as a
 * singleton. Start makes both invisible, records the DNA bar's resting position and hides the
 * arsenal button. Both setVisible methods follow one pattern: kill the group's tweens, disable
 * input, fade through fadeTransformTo, and on completion either deactivate the group or restore
 * input. The DNA bar effects snap back to the recorded position, and the icon helpers turn bar
 * icons into canvas-local points.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using AlvoRo;
using DG.Tweening;

public class SharedPanel : MonoBehaviour
{

    #region singleton

    private static SharedPanel instance;

    /// <summary>
    /// The panel is searched for when first read and then cached; with no SharedPanel in the scene,
    /// it stays null and the search repeats on later reads.
    /// </summary>
    public static SharedPanel Instance {
        get {
            if (instance == null) {
                instance = FindObjectOfType<SharedPanel>();
            }
            return instance;
        }
    }

    #endregion

    [SerializeField] private RectTransform moneyBars;
    [SerializeField] private Button moneyBardTouchZone;
    [SerializeField] private ArsenalButton arsenalButton;

    private CanvasGroup moneyBarsGroup;
    private CanvasGroup arsenalButtonGroup;

    /// <summary>
    /// The resting anchored position, captured in Start, that every DNA bar effect resets to.
    /// </summary>
    private Vector2 defaultDnaBarPosition;


    void Start()
    {
        moneyBarsGroup = moneyBars.GetComponent<CanvasGroup>();
        moneyBarsGroup.alpha = 0;

        arsenalButtonGroup = arsenalButton.GetComponent<CanvasGroup>();
        arsenalButtonGroup.alpha = 0;

        defaultDnaBarPosition = GetDnaBar().GetComponent<RectTransform>().anchoredPosition;

        // Alpha is already 0 here, so this call only runs if the group is still interactable, and
        // the hide then clears that.
        setVisibleForArsenalButton(false, true, 0f, 0.05f, true);
    }

    public Canvas canvas;
    public static Canvas Canvas {
        get {
            // Falls back to the first Canvas found and stores it on the singleton.
            if (Instance.canvas == null) Instance.canvas = FindObjectOfType<Canvas>();
            return Instance.canvas;
        }
    }

    void Update() { }

    public void setVisibleForMoneyBars( bool value, bool animated = true, float delay = 0, bool interactableAfterShow = false ) {

        float to = value ? 1 : 0;
        // Skips only when alpha already matches and both interactable and interactableAfterShow
        // equal value, so a show with interactableAfterShow false always reruns.
        if( to == moneyBarsGroup.alpha && moneyBarsGroup.interactable == value && value == interactableAfterShow) return;

        // Killing without completing leaves alpha where the old fade stopped, and the new fade
        // starts from there.
        DOTween.Kill( moneyBarsGroup , false );

        moneyBardTouchZone.image.raycastTarget = true;
        moneyBars.gameObject.SetActive( value );
        moneyBardTouchZone.interactable = moneyBarsGroup.interactable = moneyBarsGroup.blocksRaycasts = false;

        // fadeTransformTo reactivates the object, so a hide still fades out visibly; deactivation
        // waits for the completion callback.
        fadeTransformTo( moneyBarsGroup, to, (animated ? 0.35f : 0), delay )
            .OnComplete( () =>
            {
                if( moneyBarsGroup.alpha == 0 ) moneyBarsGroup.gameObject.SetActive( false );
                else
                    moneyBardTouchZone.interactable = moneyBarsGroup.interactable = moneyBarsGroup.blocksRaycasts = interactableAfterShow;
            } )
            .SetTarget( moneyBarsGroup );
    }

    public void setVisibleForArsenalButton( bool value = true, bool animated = true, float delay = 0, float time = 0.05f, bool interactableAfterShow = true ) {

        float to = value ? 1 : 0;
        // Compares with the state the call ends in, so a hidden button whose group is still
        // interactable reruns the hide.
        if( to == arsenalButtonGroup.alpha && arsenalButtonGroup.interactable == ( value && interactableAfterShow )) return;

        DOTween.Kill( arsenalButtonGroup, false );

        arsenalButtonGroup.interactable = arsenalButtonGroup.blocksRaycasts = false;

        arsenalButtonGroup.gameObject.SetActive( value );

        fadeTransformTo( arsenalButtonGroup, to, (animated ? time : 0), delay )
            .OnComplete( () =>
            {
                if( arsenalButtonGroup.alpha == 0 ) arsenalButtonGroup.gameObject.SetActive( false );
                else
                    arsenalButtonGroup.interactable = arsenalButtonGroup.blocksRaycasts = interactableAfterShow;
            } )
            .SetTarget( arsenalButtonGroup );
    }

    public bool getVisibleForArsenalButton() {
        // Also true while a fade is in progress, not only when fully shown.
        return arsenalButtonGroup.alpha > 0;
    }


    Tweener fadeTransformTo( CanvasGroup group, float value, float time, float delay ) {
        group.gameObject.SetActive( true );
        // Targeting the group lets DOTween.Kill(group) in the setVisible methods cancel this fade
        // together with its OnComplete.
        return group.DOFade( value, time ).SetTarget( group ).SetDelay( delay );
    }

    public RectTransform GetMoneyBars() {
        return moneyBars;
    }

    public CreditsBar GetCreditsBar() {
        return moneyBars.Find( "MoneyBar" ).GetComponent<CreditsBar>();
    }

    public DnasBar GetDnaBar() {
        return moneyBars.Find( "DnaBar" ).GetComponent<DnasBar>();
    }

    public RectTransform GetCreditsBarIcon() {
        return GetCreditsBar().getIconRect();
    }

    public RectTransform GetDnaBarIcon() {
        return GetDnaBar().getIconRect();
    }


    public Vector2 GetCreditsIconScreenPosition() {
        // The world position goes to screen space through the canvas camera, then into the canvas
        // RectTransform's local space.
        Vector2 screenPosition = Canvas.worldCamera.WorldToScreenPoint( Instance.GetCreditsBarIcon().position );
        Vector2 localPoint;
        RectTransformUtility.ScreenPointToLocalPointInRectangle( Canvas.GetComponent<RectTransform>(), screenPosition, canvas.worldCamera, out localPoint );
        return localPoint + (Vector2.left * 3.5f); // 3.5 es el padding que tiene el icono de la barra de creditos
    }

    public Vector2 GetDnaIconScreenPosition() {
        Vector2 screenPosition = Canvas.worldCamera.WorldToScreenPoint( Instance.GetDnaBarIcon().position );
        Vector2 localPoint;
        RectTransformUtility.ScreenPointToLocalPointInRectangle( Canvas.GetComponent<RectTransform>(), screenPosition, canvas.worldCamera, out localPoint );
        return localPoint + (Vector2.left * 3.5f);
    }

    private RectTransform dnaBarRect;

    public void ShakeDnaBar() {
        if( dnaBarRect == null ) dnaBarRect = GetDnaBar().GetComponent<RectTransform>();
        // Stopping earlier tweens and snapping to the rest position keeps repeated calls from
        // drifting the bar.
        DOTween.Kill( dnaBarRect, false );
        resetDnaBarPos( dnaBarRect );
        if( dnaBarRect.anchoredPosition == defaultDnaBarPosition ) {
            // Shakes horizontally only, by up to 10 units, with 15 vibrato and no randomness, for
            // 0.5 s. Both the completion and the 0.5 s delayed call reset the position, and both
            // target the rect, so the next Kill cancels them.
            dnaBarRect.DOShakePosition( 0.5f, new Vector3( 10, 0, 0 ), 15, 0f ).SetTarget( dnaBarRect ).OnComplete( () => { resetDnaBarPos( dnaBarRect ); } );

            DOVirtual.DelayedCall( 0.5f, () => { resetDnaBarPos( dnaBarRect ); } ).SetTarget( dnaBarRect );
        }
    }

    void resetDnaBarPos( RectTransform dnaBarRect ) {
        dnaBarRect.anchoredPosition = defaultDnaBarPosition;
    }

    public void SpendDnaEffect() {
        if( dnaBarRect == null ) dnaBarRect = GetDnaBar().GetComponent<RectTransform>();
        DOTween.Kill( dnaBarRect, false );
        resetDnaBarPos( dnaBarRect );
        if( dnaBarRect.anchoredPosition == defaultDnaBarPosition ) {
            // One 5-unit jump over 0.5 s that lands where it started, with the same double reset
            // as the shake.
            dnaBarRect.transform.DOLocalJump( dnaBarRect.transform.localPosition, 5f, 1, 0.5f ).SetTarget( dnaBarRect ).OnComplete( () => { dnaBarRect.anchoredPosition = defaultDnaBarPosition; } );

            DOVirtual.DelayedCall( 0.5f, () => { dnaBarRect.anchoredPosition = defaultDnaBarPosition; } ).SetTarget( dnaBarRect );
        }

        // The sound plays on every call, whichever way the animation branch went.
        Audio.PlaySound( "UI/dna_spend", SoundManager.Instance.SoundVolume, 0 );
    }

    public RectTransform GetIconOf( Transform parent ) {
        return parent.Find( "Icon" ).GetComponent<RectTransform>();
    }

    public ArsenalButton GetArsenalButton() {
        return arsenalButton;
    }


    /// <summary>
    /// Refreshes the cached timer and restarts itself by name a second later while time remains;
    /// with zero or fewer seconds left it stops.
    /// </summary>
    public IEnumerator checkSpeedUpTimer() {

        // The seconds left are read before cacheUpTimeNow, so the stop check uses the value from
        // before the refresh.
        int seconds = Timers.Instance.speedTimeLeft;

        Timers.Instance.cacheUpTimeNow();

        if( seconds <= 0 ) yield break;

        yield return new WaitForSeconds( 1 );
        // Started by name, so StopCoroutine with the same string can end the chain.
        StartCoroutine( "checkSpeedUpTimer" );

        yield break;
    }

}
