/*
 * Owns the full-screen splash and tutorial overlays and a shared dialog window, each built on
 * first use from NGUI prefabs anchored to the UI root. Init fetches the managers these need, so it
 * must run before any show method; reinitialization is allowed and drops the dialog. The loading
 * label animates through an Update subscription that cycles dots on a timer. The tutorial sits
 * over the splash, steps through images and localized texts, and keeps a cursor visibility request
 * open while shown.
 */
using System;
using TelnoFen.Infrastructure;
using UnityEngine;
using TelnoFen.MagicCraft;

public class LoadingScreenManager : Singleton
{
    private PrefabsManager prefabsManager_;
    private NGUIManager nguiManager_;
    private CursorManager cursorManager_;
    private UnityEvent unityEvent_;

    /// <summary>
    /// Seconds between two steps of the loading dots.
    /// </summary>
    private float loadingIndicatorInterval_ = 0.5f;
    /// <summary>
    /// Time.time at which the next dot step is due; at 0 the first Update after subscribing updates
    /// at once.
    /// </summary>
    private float loadingIndicatorTime_ = 0;
    private int dotsCounter_ = 0;

    private int currentTutorialItem_ = 0;

    private DialogWindow dialogWindow_;

    public override bool AllowReinitialization
    {
        get
        {
            return true;
        }
    }

    public SplashScreenHierarchy SplashScreen { get; private set; }

    public TutorialScreenHierarchy TutorialScreen { get; private set; }

    public override void Init()
    {
        SingletonManager.Get(out prefabsManager_);
        SingletonManager.Get(out nguiManager_);
        SingletonManager.Get(out cursorManager_);
        SingletonManager.Get(out unityEvent_);
        // Forgets the dialog so, after reinitialization, the next message builds a fresh
        // DialogWindow.
        dialogWindow_ = null;
    }

    public void CanHideLoadingScreen()
    {
        if (SplashScreen != null)
        {
            // Only the splash is hidden; an open tutorial stays up.
            SplashScreen.gameObject.SetActive(false);
        }
    }

    private void HideTutorialScreen()
    {
        if (TutorialScreen != null)
        {
            TutorialScreen.gameObject.SetActive(false);
            // Withdraws the cursor request made under this same owner in ShowTutorialScreen.
            cursorManager_.SetVisiblePlease(this, false);
        }
    }

    public void ShowSplashScreen(bool showLoadingIndicator = false, string description = "")
    {
        // Built on the first call; every call shows or hides the loading indicator as asked (its
        // update, once subscribed, stays subscribed).
        if (SplashScreen == null)
        {
            this.prefabsManager_.Load(PrefabHolders.LoadingScreen);
            this.SplashScreen = this.prefabsManager_.InstantiateNGUIIn<SplashScreenHierarchy>(PrefabNamesNGUI.SplashScreen, this.nguiManager_.UiRoot.gameObject);
            this.SplashScreen.widget.SetAnchor(this.nguiManager_.UiRoot.gameObject, 0, 0, 0, 0);
        }
        SplashScreen.loadingLabel.gameObject.SetActive(showLoadingIndicator);
        if (showLoadingIndicator)
        {
            unityEvent_.Subscribe(UnityEventType.Update, UpdateLoadingIndicator);
        }

            this.SplashScreen.description.text = description;
        this.SplashScreen.gameObject.SetActive(true);
    }

    private void UpdateLoadingIndicator()
    {
        if (Time.time >= loadingIndicatorTime_)
        {
            loadingIndicatorTime_ = Time.time + loadingIndicatorInterval_;
            dotsCounter_++;
            // Counter 1, 2, 3, 4 gives 1, 2, 0, 1 dots, so the label cycles through zero to two
            // dots and never shows three.
            int dots = dotsCounter_ % 3;
            SplashScreen.loadingLabel.text = string.Format("{0}{1}", Localisations.Get("UI_Loading"), new string('.', dots));
        }
    }

    public void ShowTutorialScreen(string description = "")
    {
        // The splash is put behind the tutorial without the indicator; its description shows the
        // text passed here.
        ShowSplashScreen(false, description);

        if (TutorialScreen == null)
        {
            this.prefabsManager_.Load(PrefabHolders.LoadingScreen);
            this.TutorialScreen = this.prefabsManager_.InstantiateNGUIIn<TutorialScreenHierarchy>(PrefabNamesNGUI.TutorialScreen, this.nguiManager_.UiRoot.gameObject);
            this.TutorialScreen.widget.SetAnchor(this.nguiManager_.UiRoot.gameObject, 0, 0, 0, 0);

            EventDelegate.Set(TutorialScreen.nextButton.onClick, NextTutorialItem);
            EventDelegate.Set(TutorialScreen.playButton.onClick, HideTutorialScreen);
            // The play button, labelled Skip, closes the tutorial at any point.
            TutorialScreen.playButtonLabel.text = Localisations.Get("UI_Skip");
        }

        // Every show starts again from the first image.
        currentTutorialItem_ = 0;
        SetTutorialItem(currentTutorialItem_);
        cursorManager_.SetVisiblePlease(this, true);
        TutorialScreen.gameObject.SetActive(true);
    }

    private void NextTutorialItem()
    {
        currentTutorialItem_++;
        // With 3 images, pressing next on index 2 makes it 3, which hides the tutorial instead of
        // indexing past the end.
        if (currentTutorialItem_ >= TutorialScreen.tutorialImages.Length)
        {
            HideTutorialScreen();
        }
        else
        {
            SetTutorialItem(currentTutorialItem_);
        }
    }

    private void SetTutorialItem(int id)
    {
        TutorialScreen.texture.mainTexture = TutorialScreen.tutorialImages[id];
        // Text keys count from 1: image 0 uses "tutor_text_1".
        TutorialScreen.description.text = Localisations.Get("tutor_text_" + ( id + 1 ));
    }

    public void ShowDialogueMessage(string message, EventDelegate.Callback okHandler = null, string confirmation = "ok", string cancel = "cancel")
    {
        // Both message methods share one DialogWindow, made on first use.
        if (dialogWindow_ == null)
        {
            dialogWindow_ = new DialogWindow();
        }
        
        // The stack trace is logged so the caller that raised the message can be found.
        Log.Info("ShowDialogueMessage {0}\n{1}", message, Environment.StackTrace);
        dialogWindow_.ShowDialogueMessage(okHandler, message, confirmation, cancel);
    }

    public void ShowMessage(string message, EventDelegate.Callback okHandler = null, string confirmation = "ok")
    {
        if (dialogWindow_ == null)
        {
            dialogWindow_ = new DialogWindow();
        }

        Log.Info("ShowMessage {0}\n{1}", message, Environment.StackTrace);
        dialogWindow_.ShowMessage(okHandler, message, confirmation);
    }
}
