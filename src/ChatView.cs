/*
 * Builds and drives the chat window: the constructor loads the chat prefab, keeps it across scene
 * loads, fades both widgets out and binds the four buttons to Send, Switch, Show and Hide. Sending
 * and channel switching are handed to the sendMessage and switchChannel delegates, while incoming
 * traffic arrives through the messages field and DeferredIncrement. BeginUpdate must be called
 * before UpdateChatWindow runs through the hierarchy's personalUpdate hook. That method applies
 * settings, unread counts, pending message lists and the send rate limit.
 */
using DG.Tweening;
using TelnoFen;
using TelnoFen.MagicCraft;
using TelnoFen.MagicCraft.Actors;
using TelnoFen.MagicCraft.Content;
using System;
using System.Collections;
using System.Collections.Generic;
using TelnoFen.MagicCraft.Network.Chat;
using TelnoFen.Infrastructure;
using UnityEngine;

public class ChatView
{
    #region Delegates
    public delegate void SwitchChannel();
    public delegate void SendMessage(string message);
    #endregion

    private float duration_ = 0.4f;
    private PlayerManager playerManager_;
    private PrefabsManager prefabsManager_;

    public SendMessage sendMessage;
    public SwitchChannel switchChannel;

    public ChatView()
    {
        SingletonManager.Get<PrefabsManager>(out prefabsManager_);

        prefabsManager_.Load(PrefabHolders.NGuiBasePrefabsHolder);
        charHierarchy = prefabsManager_.Instantiate<UIChatRootHierarchy>(PrefabNames.UIChatRoot);
        GameObject.DontDestroyOnLoad(charHierarchy.gameObject);

        HideWidget(charHierarchy.ChatBoxWidget);
        HideWidget(charHierarchy.ChatButtonWidget);

        EventDelegate.Set(charHierarchy.SendButton.onClick, Send);
        EventDelegate.Set(charHierarchy.ChannelButton.onClick, Switch);
        EventDelegate.Set(charHierarchy.ShowButton.onClick, Show);
        EventDelegate.Set(charHierarchy.HideButton.onClick, Hide);

        times = new Queue<float>();
    }

    public UIChatRootHierarchy charHierarchy { get; private set; }

    private int messageCount_ = 0;
    private string ShowButtonLocalize = "Chat";
    private bool isOpened = false;
    private bool initParams = true;

    #region ON SEND MESSAGE RULE
    /// <summary>
    /// Rate limit: at most MessageLimitCount sends within any MessageLimitTime seconds; both are
    /// overwritten once from the client settings in UpdateChatWindow.
    /// </summary>
    public int MessageLimitCount = 3;
    public float MessageLimitTime = 5.0f;
    /// <summary>
    /// Unscaled timestamps of the most recent sends, oldest at the front, never more than
    /// MessageLimitCount after TimeShift.
    /// </summary>
    private Queue<float> times;
    private float time1;
    private float time2;
    private float time3;
    #endregion
    /// <summary>
    /// Unread messages counted while the box is closed; folded into the button label on the next
    /// UpdateChatWindow.
    /// </summary>
    private int deffered = 0;
    /// <summary>
    /// Drops the oldest timestamp once the queue is full, so only the last MessageLimitCount sends
    /// are kept.
    /// </summary>
    private void TimeShift()
    {
        try
        {
            if (times.Count >= MessageLimitCount)
                times.Dequeue();
            times.Enqueue(Time.unscaledTime);
        }
        catch (Exception ee)
        {
            Log.Error(ee.ToString());
        }
    }
    private void TestSendEnabled()
    {
        try
        {
            // Sending is allowed while fewer than the limit have been recorded, or once the oldest
            // of them is older than the window. Example with 3 sends in 5 s at times 10, 11 and
            // 12: at 14 the cutoff is 9, not past 10, so the button is disabled; at 15.5 the
            // cutoff 10.5 is past 10 and it is enabled again.
            float limitT = Time.unscaledTime - MessageLimitTime;
            EnableSend(times.Count < MessageLimitCount || limitT > times.Peek());
        }
        catch (Exception ee)
        {
            Log.Error(ee.ToString());
        }
    }
    public void EnableSend(bool enable)
    {
        charHierarchy.SendButton.isEnabled = enable;
    }

    public void BeginUpdate()
    {
        charHierarchy.personalUpdate = UpdateChatWindow;
    }
    /// <summary>
    /// Counts only while the box is closed, so messages arriving with the chat open don't raise the
    /// unread badge.
    /// </summary>
    public void DeferredIncrement(int i = 1)
    {
        if (!isOpened)
            deffered += i;
    }
    /// <summary>
    /// A zero total shows the bare label, otherwise the count is appended, e.g. 2 unread gives
    /// "Chat: +2". The button is faded in either way.
    /// </summary>
    public void IncrementMessageCount(int i = 1)
    {
        messageCount_ += i;
        if (messageCount_ == 0)
        {
            charHierarchy.ShowLabel.text = ShowButtonLocalize;
        }
        else
        {
            charHierarchy.ShowLabel.text = string.Format("{0}: +{1}", ShowButtonLocalize, messageCount_);
        }
        ShowWidget(charHierarchy.ChatButtonWidget);
    }

    public void ShowChatButton()
    {
        ShowWidget(charHierarchy.ChatButtonWidget);
    }

    private void ShowWidget(UIWidget w)
    {
        // Tweens alpha from its current value through the captured getter and setter, so a fade
        // that starts mid-way continues from there.
        DOTween.To(
            () => { return w.alpha; },
            (a) => { w.alpha = a; },
            1.0f,
            duration_)
            .SetEase(Ease.InOutQuad);
    }
    private void HideWidget(UIWidget w)
    {
        DOTween.To(
            () => { return w.alpha; },
            (a) => { w.alpha = a; },
            0.0f,
            duration_)
            .SetEase(Ease.InOutQuad);
    }

    /// <summary>
    /// Does nothing unless a handler is attached; the rate limit acts through the send button's
    /// enabled state, so a send only records its time here.
    /// </summary>
    public void Send()
    {
        if (sendMessage != null)
        {
            sendMessage(charHierarchy.MessageField.value);
            charHierarchy.MessageField.value = "";
            TimeShift();
        }
    }
    public void Switch()
    {
        if (switchChannel != null)
            switchChannel();
    }

    private void SetPlayerEnabled(bool flag)
    {
        if (playerManager_ != null)
        {
            Log.Temp("SetPlayerEnabled");
            playerManager_.PlayerController.SetEnabledPlease(this, flag);
        }
    }
    public void Show()
    {
        // Opening clears the unread count and takes input away from the player controller.
        messageCount_ = 0;
        HideWidget(charHierarchy.ChatButtonWidget);
        ShowWidget(charHierarchy.ChatBoxWidget);
        SetPlayerEnabled(false);
        isOpened = true;
    }

    public void Hide()
    {
        messageCount_ = 0;
        HideWidget(charHierarchy.ChatBoxWidget);
        // A zero increment refreshes the label to the bare text after the count reset and fades
        // the chat button back in.
        IncrementMessageCount(0);
        SetPlayerEnabled(true);
        isOpened = false;
    }

    public UILabel CreateChatMessage(GameObject parent)
    {
        GameObject m = GameObject.Instantiate(charHierarchy.MessagePrefab);
        UILabel l = m.GetComponent<UILabel>();
        // SetParent keeps world placement, so the local transform is reset afterwards to put the
        // label at the table origin with unit scale.
        m.transform.SetParent(parent.transform);
        m.transform.localPosition = Vector3.zero;
        m.transform.localRotation = Quaternion.identity;
        m.transform.localScale = Vector3.one;
        return l;
    }

    /// <summary>
    /// Pending message list; when set, the next UpdateChatWindow rebuilds the table from it and
    /// clears the field.
    /// </summary>
    public List<Message> messages;

    public void UpdateChatWindow()
    {
        // PlayerManager may not exist yet when the view is built, so it is looked up on each
        // update until found.
        if (playerManager_ == null)
        {
            SingletonManager.TryGet(out playerManager_);
        }
        // Limits are read from the client settings only once, the first time those settings exist.
        if (initParams && ContentMap.ClientSettings != null)
        {
            initParams = false;
            MessageLimitCount = ContentMap.ClientSettings.MessageLimitCount;
            MessageLimitTime = ContentMap.ClientSettings.MessageLimitTime;
            Log.Temp(string.Format("MessageLimitCount {0}\nMessageLimitTime {1}", MessageLimitCount, MessageLimitTime));
        }
        if (deffered > 0)
        {
            IncrementMessageCount(deffered);
            deffered = 0;
        }
        if (messages != null)
        {
            Clear();
            FillByMessages(messages);
            messages = null;
        }
        TestSendEnabled();
    }

    public void Clear()
    {
        foreach (Transform t in charHierarchy.MessagesTable.transform)
        {
            GameObject.Destroy(t.gameObject);
        }
    }

    public void FillByMessages(List<Message> messages)
    {
        UILabel label;
        foreach (Message m in messages)
        {
            label = CreateChatMessage(charHierarchy.MessagesTable.gameObject);
            label.text = m.ToBBString();
        }
        charHierarchy.MessagesTable.Reposition();
        charHierarchy.ScrollView.ResetPosition();
    }
}
