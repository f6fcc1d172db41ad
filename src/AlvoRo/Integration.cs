/*
 * Signs the player in to Google Play game services through the SA cross-platform plugin and
 * decides whether cloud saving is used. Init checks that Play services are present, or asks the
 * plugin to provide them, and then StartIntegration signs in. On success, the normal path raises
 * OnSuccessfulConnection after a delay, while the achievements path sets up cloud saving and
 * achievements and opens their UI. On failure, UserRefused stores the refusal and raises
 * OnUserRefused. The static state is shared: connectionAttempted, the current player,
 * cloudIntegrationStatus and the refusal flag in PlayerPrefs. checkNames compares the device's
 * account id with the signed-in one and sets the status, asking the user when needed, and
 * cloudEnabled reads the result.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace AlvoRo
{
    public class Integration : SingletonMonoBehaviour<Integration>
    {
        /// <summary>
        /// ActionPlayerConnected raises OnSuccessfulConnection, and UserRefused raises
        /// OnUserRefused.
        /// </summary>
        public System.Action OnSuccessfulConnection;
        public System.Action OnUnsuccessfulConnection;
        public System.Action OnUserRefused;

        /// <summary>
        /// Set by a finished connection, by a refusal and by any player update, and required by
        /// IsConnected; Clear resets it.
        /// </summary>
        public static bool connectionAttempted = false;
        static SA.CrossPlatform.GameServices.UM_iPlayer CurrentPlayer;

        static string refuseTag = "ConnectionRefused";
        /// <summary>
        /// Stored in PlayerPrefs: true only when the stored value is 1, and false when the key is
        /// missing. The setter does not save; UserRefused calls PlayerPrefs.Save after setting it.
        /// </summary>
        public static bool userRefused {
            get {
                if(PlayerPrefs.HasKey(refuseTag)) {
                    return (PlayerPrefs.GetInt(refuseTag, 0) == 1) ? true : false;
                } else {
                    return false;
                }

            }
            set {
                PlayerPrefs.SetInt(refuseTag, (value == true) ? 1 : 0);
            }
        }

        public enum CloudIntegrationStatus{
            unknown,        // мы не знаем да начала запуска игры факт существования облачного аккаунта который был последний раз использован на этом устройстве
            samePlayer,     // текущий аккаунт полностью совпадает с имеющимся на устройстве. можно смело использовать облако
            newPlayerClaimProgress, // на устройстве имеется прогресс но не привязанный ни к какому аккаунту. можно его побрать себе и дальше мучиться.
            newPlayerClearProgress, // на устройстве имеется прогресс но привязанный к другому акаунту. можно его обнулить и обратно тркнуть в облако.
            continueWithoutSaving, // Куму это не нужно - можно продолжить без сохранения.
        }
        /// <summary>
        /// Starts as unknown; checkNames, the cloud dialog and UserRefused change it, and Clear
        /// puts it back.
        /// </summary>
        public static CloudIntegrationStatus cloudIntegrationStatus = CloudIntegrationStatus.unknown;



        /// <summary>
        /// Resets the static connection state and the cloud saver and detaches the player listener;
        /// the stored refusal and CurrentPlayer are left unchanged.
        /// </summary>
        public void Clear()
        {
            cloudIntegrationStatus = CloudIntegrationStatus.unknown;
            connectionAttempted = false;
            Singleton<CloudSaver>.Instance.Clear();
            SA.CrossPlatform.GameServices.UM_GameService.SignInClient.OnPlayerUpdated.RemoveListener(OnPlayerChanged);
        }

        /// <summary>
        /// Only posts a system popup with this name and changes no state.
        /// </summary>
        void DestroyIntegrationObjectsAndStatics()
        {
            DSPopup.CreateSystem(
                "",
                "DestroyIntegrationObjectsAndStatics",
                false);
        }

        public void Init(bool fromAchievements=false)
        {
            Debug.Log("Integration Init");
            // Resetting the flag here gives each Init call one retry on sign-in error 8.
            signInRetried = false;
            DSPopup.CreateSystem(
                "Integration Init",
                "StartIntegration",
                false);
            // 0 is the Play services success code; any other code goes through
            // MakeGooglePlayServicesAvailable, and if that fails the flow ends in UserRefused.
            int status = SA.Android.GMS.Common.AN_GoogleApiAvailability.IsGooglePlayServicesAvailable();

            // A stored refusal goes straight to UserRefused unless the call comes from the
            // achievements path, which skips this check.
            if(fromAchievements == false && userRefused == true)
            {
                UserRefused();
            }
            else if(status == 0)
            {
                StartIntegration(fromAchievements);
            }
            else
            {
                Debug.Log("Api not avaliable on current device, trying to resolve");
                SA.Android.GMS.Common.AN_GoogleApiAvailability.MakeGooglePlayServicesAvailable(delegate(SA.Foundation.Templates.SA_Result result) {
                    if(result.IsSucceeded) {
                        StartIntegration(fromAchievements);
                    }
                    else {
                        UserRefused();
                    }
                });
            }
        }

        public void StartIntegration(bool fromAchievements = false)
        {
            AndroidJNIHelper.debug = false;


            // Cleared before signing in so the new attempt does not count as refused; a failure
            // sets it again.
            userRefused = false;
            // Removing the listener before adding it keeps OnPlayerChanged attached once, even
            // when StartIntegration runs again on a retry.
            SA.CrossPlatform.GameServices.UM_GameService.SignInClient.OnPlayerUpdated.RemoveListener(OnPlayerChanged);
            SA.CrossPlatform.GameServices.UM_GameService.SignInClient.OnPlayerUpdated.AddListener(OnPlayerChanged);
            Debug.Log("Just before sign in: from achievements? "+ fromAchievements);
            DSPopup.CreateSystem(
                "Starting Integration",
                "", false);
            SA.CrossPlatform.GameServices.UM_GameService.SignInClient.SingIn(
                delegate(SA.Foundation.Templates.SA_Result result) {
                    // Kills delayed calls that earlier attempts targeted at this object, so only
                    // the latest sign-in result acts.
                    DOTween.Kill(gameObject, false);
                    Debug.Log("SignIn IsSucceeded: " + result.IsSucceeded);
                    if (result.IsSucceeded) {
                        Debug.Log("SignIn Succeeded "+CurrentDisplayName);
                        DSPopup.CreateSystem(
                            "Connected "+ CurrentDisplayName,
                            "from Achievements ? "+ fromAchievements,
                            true);
                        if (fromAchievements)
                        {
                            // Cloud saving and achievements are initialised before the UI opens.
                            // ShowAchievementsUI still checks IsConnected, whose
                            // connectionAttempted flag is set on this path only by
                            // OnPlayerChanged; if the check fails, it calls Init(true) again.
                            DOVirtual.DelayedCall(0.3f, delegate
                            {
                                DSPopup.CreateSystem(
                            "Connected from Achievements"+ CurrentDisplayName,
                            "opening achievements UI",
                            true);
                                // прокачиваем облако (почищаем если надо)
                                Singleton<CloudSaver>.Instance.Init();

                                // прокачиваем ачивки
                                Singleton<AchievManager>.Instance.Init();
                                ShowAchievementsUI();
                            }).SetTarget(gameObject);
                        }
                        else
                        {
                            // After one second, the normal path marks the attempt as finished and
                            // raises OnSuccessfulConnection.
                            DOVirtual.DelayedCall(1f, ActionPlayerConnected).SetTarget(gameObject);
                        }
                    } else {
                        
                        // обработаем ошибку подключения
                        DSPopup.CreateSystem(
                            "Login Error",
                            "code : " + result.Error.Code,
                            true);

                        // Error code 8 starts sign-in once more, skipping UserRefused; a second
                        // failure and other codes end in UserRefused.
                        if (result.Error.Code == 8 && !signInRetried) {
                            signInRetried = true;
                            StartIntegration(fromAchievements);
                            return;
                        } else if (result.Error.Code == 12501 || result.Error.Code == 16) {
                            DSPopup.CreateSystem(
                                "Юзер действительно отказался от логина",
                                "Продолжаем игру оффлайн",
                                true);
                        }
                        UserRefused();
                    }
                }
            );
        }

        private void ActionPlayerConnected()
        {
            connectionAttempted = true;
            if(OnSuccessfulConnection!=null) OnSuccessfulConnection();
        }

        // тут основной алгоритм после отказа
        void UserRefused ()
        {
            DSPopup.CreateSystem("Unsuccessful Connection", ":(", true);
            // Marks the attempt finished and stores the refusal, so later Init calls outside the
            // achievements path skip sign-in. The continueWithoutSaving status turns cloudEnabled
            // off, and the refusal is saved before OnUserRefused is raised.
            connectionAttempted = true;
            userRefused = true;
            cloudIntegrationStatus=CloudIntegrationStatus.continueWithoutSaving;
            PlayerPrefs.Save();

            if(OnUserRefused!=null) OnUserRefused();
        }

        /// <summary>
        /// The open cloud dialog; while it is non-null, CloudUserDialog creates no second dialog,
        /// and the dialog's AnyCallback sets it back to null.
        /// </summary>
        private DSPopup popup;
        private bool userAnswered;
        private bool signInRetried;

        /// <summary>
        /// Runs on each player update from the plugin; a null player is handled as a refusal.
        /// </summary>
        private void OnPlayerChanged()
        {
            connectionAttempted = true;
            CurrentPlayer = SA.CrossPlatform.GameServices.UM_GameService.SignInClient.PlayerInfo.Player;

            if(CurrentPlayer != null) {
                DSPopup.CreateSystem("OnPlayerChanged!", CurrentDisplayName+ " : "+ CurrentId, true);
            } else {
                DSPopup.CreateSystem("OnPlayerChanged!", "NO LOGIN!", true);
                UserRefused();
            }
        }

        // Те функции,процедуры и оберты которые позволяют получить текущие данные об аккаунте к которому привязан аппарат
        public static string CurrentId {
            // Returns an empty string when no player is signed in; CurrentDisplayName behaves the
            // same way.
            get {
                if(CurrentPlayer != null) 
                    return CurrentPlayer.Id; 
                else
                    return "";
            }
        }

        public static string CurrentDisplayName {
            get {
                if(CurrentPlayer != null) 
                    return CurrentPlayer.DisplayName; 
                else
                    return "";
            }
        }

        /// <summary>
        /// Opens the achievements UI when connected; otherwise it calls Init(true), which ignores a
        /// stored refusal and comes back here after a successful sign-in.
        /// </summary>
        public void ShowAchievementsUI () {
            if(IsConnected == true) {
                SA.CrossPlatform.GameServices.UM_GameService.AchievementsClient.ShowUI();
                Debug.Log("Showing Achievements UI");
            } else {
                Init(true);
            }
        }

        public static bool IsConnected {
            get {
                // All four conditions must hold: an attempt has finished, the id is non-empty, a
                // player object exists and the plugin reports SignedIn.
                return ((connectionAttempted == true) && (CurrentId != "") && (SA.CrossPlatform.GameServices.UM_GameService.SignInClient.PlayerInfo.Player != null) && SA.CrossPlatform.GameServices.UM_GameService.SignInClient.PlayerInfo.State == SA.CrossPlatform.GameServices.UM_PlayerState.SignedIn);
            }
        }



        // собственно проверяем на соответствие данных облака и устройства если они разные то спрашиваем у пользователя - какую часть прогресса он хочет синхронизировать
        public void checkNames()
        {

            Debug.Log("Checking names!");
            // The account id saved with the local progress, compared below with the signed-in id.
            string localAccountId = PlayerProfile.accountId;
            DSPopup.CreateSystem(
                "Checking names",
                localAccountId+" и " + CurrentId,
                false);
            if (localAccountId == CurrentId){
                // текущий локальный в практике  PlayerProfile. на устройстве совпадает с привязанным юзером к платформе. все хорошо и нечего не надо делать
                Debug.Log("Local Player Id == Remote Player Id. Everything is good to go.");
                cloudIntegrationStatus=CloudIntegrationStatus.samePlayer;
                DSPopup.CreateSystem(
                    "OK",
                    "Текущий локальный прогресс принадлежит "+PlayerProfile.accountName,
                    true);
            } else if(localAccountId.Equals(string.Empty))
            {
                DSPopup.CreateSystem(
                    "Attention",
                    "Текущий локальный прогресс никому не принадлежит. Присваиваем для "+CurrentDisplayName,
                    true);
                cloudIntegrationStatus=CloudIntegrationStatus.newPlayerClaimProgress;
            }else
            {
                //спрашиваем у юзера может очистить свой локальный прогресс
                DSPopup.CreateSystem(
                "Integration : Check Names "+Time.time.ToString(),
                "Аккаунт сменился! \n"+
                PlayerProfile.accountName +
                " на " +
                CurrentDisplayName+"\n"+
                    "cloudSaveAvailableOnStart = "+CloudSaver.cloudSaveAvailableOnStart, true);

                // If a cloud save was found at start, local progress is marked for clearing for
                // the new account without asking; otherwise the user chooses in CloudUserDialog.
                if (CloudSaver.cloudSaveAvailableOnStart) cloudIntegrationStatus=CloudIntegrationStatus.newPlayerClearProgress;
                else StartCoroutine(
                    CloudUserDialog());
            }
        }

        System.Collections.IEnumerator CloudUserDialog()
        {
            if (popup == null)
            {
                // The localized cloud_message takes the old and new account names as its two
                // format arguments, each wrapped in a color tag, and uses ## to mark line breaks.
                string message = string.Format(
                    Singleton<LocalizationManager>.Instance.Get("cloud_message"),
                    "<color=#fed004ff>"+PlayerProfile.accountName+"</color>",
                    "<color=#fed004ff>"+CurrentDisplayName+"</color>");
                message = message.Replace("##", "\n");

                popup = DSPopup.Create(
                    Singleton<LocalizationManager>.Instance.Get("cloud_title"),
                    message,
                    Singleton<LocalizationManager>.Instance.Get("cloud_clear"),
                    Singleton<LocalizationManager>.Instance.Get("ui.gameover.continue"),
                    true,
                    null
                );

                // The cloud_clear button chooses clearing the progress, and the continue button
                // chooses playing without cloud saves.
                popup.YesCallback =
                    () =>
                    {
                        DSPopup.CreateSystem(
                            "YES",
                            "answered yes. sooooo.....",
                            false);
                        cloudIntegrationStatus=CloudIntegrationStatus.newPlayerClearProgress;
                    };
                popup.NoCallback =
                    () =>
                    {
                        cloudIntegrationStatus=CloudIntegrationStatus.continueWithoutSaving;
                    };
                popup.AnyCallback =
                    () =>
                    {
                        popup = null;
                    };
            }

            // Polls once a second: while the status is still unknown, the method runs itself again
            // nested; because popup is still set, that run only waits. The chain ends one second
            // after the status changes.
            yield return new WaitForSeconds(1f);
            if (cloudIntegrationStatus == CloudIntegrationStatus.unknown) yield return StartCoroutine(CloudUserDialog());
        }

        /// <summary>
        /// True for every status except continueWithoutSaving, including unknown before any check
        /// has run.
        /// </summary>
        public static bool cloudEnabled{
            get{
                return cloudIntegrationStatus != CloudIntegrationStatus.continueWithoutSaving;
            }
        }
    }
}
