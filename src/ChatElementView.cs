/*
 * Shows one chat message as a list cell and lets a club leader swipe it sideways to reveal a
 * delete button. Once the view model is attached, the cell subscribes to the model's message,
 * removal, sending and open-chat changes, binds the like, delete and select buttons, and fills
 * itself from the message. OnChatInfoChanged resets every part of the layout and then shows only
 * the parts for the message's type. Press and drag events from the drag scroll view feed a small
 * swipe state (isPress, isDragging, time, deltaY), which FixedUpdate advances and a released press
 * clears.
 */
using Cirrious.CrossCore.WeakSubscription;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Unity.Views;
using DG.Tweening;
using System;
using UnityEngine;

public class ChatElementView : BaseCollectionViewCell<ChatElementViewModel>
{
public GameObject LevelContainer;
public UITexture ProfilePic;
public UILabel Name;
public UILabel Message;
public UILabel Level;
public UISprite LeaderIcon;

public UIWidget LikeContainer;
public UIWidget ProfilePicContainer;

public GameObject DragObject;
public UIDragScrollView DragScrollView;
 
[Space(10)] public UIButton LikeButton;
public UISprite LikeIcon;
public UILabel LikeCount;
public Color LikedColor;
public Color UnlikedColor;
 
[Space(10)] public UIButton DeleteButton;
[Space(10)] public UIButton SelectButton;
[Space(10)] public GameObject GotoContainer;

public GameObject SendingIcon;

public UITable RightTable;
public UIGrid LeftGrid;
public UIGrid BorderGrid;

public UILabel TimeLabel;
public UISprite DeleteIcon;

public UITexture ThumbTexture;
 
/// <summary>
/// Height of all child widgets' bounds, measured once inside the delayed bind after the first fill
/// from the message.
/// </summary>
public int Height;
 
/// <summary>
/// Swipe state: set by OnPress, read and changed by OnDrag, and advanced by FixedUpdate; a release
/// clears isDragging, time and deltaY.
/// </summary>
private bool isPress;
private bool isDragging;
/// <summary>
/// Counts FixedUpdate ticks while dragging, not seconds, so it passes the 0.5 limit in OnDrag after
/// the first tick.
/// </summary>
private float time;
/// <summary>
/// Vertical drag summed over one press, so a mostly vertical gesture stops counting as a swipe.
/// </summary>
private float deltaY;
 
#region Life Cycle
/// <summary>
/// Refreshes the time text each time the cell is enabled again, because the text is only set when
/// something changes.
/// </summary>
protected override void OnEnable() {
    base.OnEnable();
    if (ViewModel != null) {
        TimeLabel.text = ViewModel.Time;
    }
}
 
protected override void Awake() {
    base.Awake();
 
    if (LikeButton != null) {
        // The like button starts at zero scale, hidden but still active.
        LikeButton.transform.localScale = Vector3.zero;
    }
 
    // DelayBind runs the body once a view model is present, so every ViewModel access in it can
    // rely on one being set.
    this.DelayBind(() => {
        var set = this.CreateBindingSet<ChatElementView, ChatElementViewModel>();
        AddDisposable(
            ViewModel.WeakSubscribe(vm => vm.ChatInfo,
                (s, e) => { OnChatInfoChanged(); }));
        AddDisposable(
            ViewModel.WeakSubscribe(vm => vm.Removed,
                (s, e) => { OnRemoveChanged(); }));
        AddDisposable(
            ViewModel.WeakSubscribe(vm => vm.IsSending,
                (s, e) => { OnSendingChanged(); }));
 
        AddDisposable(
            ViewModel.StatusBarViewModel.WeakSubscribe(vm => vm.IsOpenChat,
                (s, e) => { OnOpenChatChanged(); }));
 
 
        set.Bind(LikeButton).To(vm => vm.LikeCommand);
        set.Bind(DeleteButton).To(vm => vm.DeleteCommand);
        set.Bind(SelectButton).To(vm => vm.SelectClickedCommand);
 
        set.Apply();
 
        // The first fill happens by direct call, since the subscriptions only fire on later
        // changes.
        OnChatInfoChanged();
        OnSendingChanged();
        // create action command
        ViewModel.CreateActionCommand.Execute();
 
        // The delete collider starts off so the hidden delete button can't be tapped until a swipe
        // opens it.
        DeleteButton.gameObject.GetComponent<Collider>().SetEnabled(false);
 
        Height = (int)NGUIMath.CalculateRelativeWidgetBounds(transform).size.y;
    });

    // These handlers are attached outside DelayBind, so drag and press input reaches the cell even
    // before a view model is set.
    UIEventListener.Get(DragScrollView.gameObject).onDrag += OnDrag;
    UIEventListener.Get(DragScrollView.gameObject).onPress += OnPress;
    UIEventListener.Get(DragScrollView.gameObject).onScroll += OnScroll;
}
#endregion Life Cycle
 
#region Event Handlers
private void OnOpenChatChanged()
{
    // Only an active cell updates its time text; a hidden cell gets its time in OnEnable instead.
    if (this.gameObject.activeSelf)
    {
        TimeLabel.text = ViewModel.Time;
    }
}

private void OnSendingChanged()
{
    SendingIcon.SetActive(ViewModel.IsSending);
}

private void OnPanelDrag(GameObject go, Vector2 delta)
{
    bool isShow = transform.localPosition.y < -640f;
    transform.GetChild(0).gameObject.SetActive(isShow);
}

private void OnRemoveChanged()
{
    if (ViewModel.Removed)
    {
        ThumbTexture.mainTexture = null;
        // Removal destroys the first child outright and asks the parent table to reposition so the
        // remaining rows close the gap.
        Destroy(transform.GetChild(0).gameObject);
        CollectionView.Grid.GetComponent<UITable>().repositionNow = true;
    }
}

private void OnScroll(GameObject go, float delta)
{
}

private void OnPress(GameObject go, bool state)
{
    isPress = state;
    // Releasing the press clears the swipe state, so the next touch starts over with zero time and
    // no vertical sum.
    if (!isPress)
    {
        isDragging = false;
        time = 0f;
        deltaY = 0f;
    }
}

private void OnDrag(GameObject go, Vector2 delta)
{
    // Only a leader can swipe a message open; other users' drags end here.
    if (!DynamoDBService.MyUserProfile.IsLeader)
    {
        return;
    }

    if (isPress)
    {
        isDragging = true;
    }

    // Once time passes 0.5, further drags do nothing until release, and FixedUpdate adds 1 each
    // tick.
    if (time > 0.5f)
    {
        return;
    }
    deltaY += delta.y;
    // Horizontal moves count only while the total vertical drag stays under 10 units. For example,
    // deltaY 4 with delta.x -20 opens the row, and deltaY 12 ignores it.
    if (Mathf.Abs(deltaY) < 10)
    {
        if (delta.x > 13)
        {
            // A rightward flick over 13 tweens the row back to x 0 over 0.3 s and turns the delete
            // collider off again.
            DragObject.transform.DOLocalMoveX(0, 0.3f);
            DeleteButton.gameObject.GetComponent<Collider>().SetEnabled(false);
        }
        else if (delta.x < -13)
        {
            // A leftward flick tweens the row open to reveal the delete button and turns its
            // collider on. The icon's anchors are refreshed because the row moved.
            DragObject.transform.DOLocalMoveX(-116.35f, 0.3f);
            DeleteButton.gameObject.GetComponent<Collider>().SetEnabled(true);
            DeleteIcon.UpdateAnchors();
        }
    }
}

public void FixedUpdate()
{
    if (isDragging)
    {
        time++;
    }
    // Each physics step pins the cell's x position to 202.75 and leaves y and z alone.
    if (transform.localPosition.x != 202.75f)
    {
        transform.localPosition = new Vector3(202.75f, transform.localPosition.y, transform.localPosition.z);
    }
}

private void OnChatInfoChanged()
{
    TimeLabel.text = ViewModel.Time;

    // Every element first goes back to a default state, so nothing from the previous message type
    // stays visible after the switch picks a layout.
    Name.text = string.Empty;
    LikeContainer.gameObject.SetActive(ViewModel.ChatInfo.CanLike);
    SetDisplay(ProfilePicContainer.gameObject, true);
    SetDisplay(LeaderIcon.gameObject, true);
    ProfilePic.mainTexture = null;
    LevelContainer.SetActive(true);
    // The level container is switched active but hidden by scale, so only a message with a level
    // scales it back up.
    SetDisplay(LevelContainer, false);
    SetDisplay(GotoContainer.gameObject, false);

    switch (ViewModel.ChatInfo.MessageType)
    {
        case ChatType.CHAT_MESSAGE:
            if (!string.IsNullOrEmpty(ViewModel.ChatInfo.UserLevel))
            {
                SetDisplay(LevelContainer, true);
                Level.text = ViewModel.ChatInfo.UserLevel;
            }

            // The local user's own messages show "You" in place of their name.
            if (ViewModel.ChatInfo.UserId.Equals(DynamoDBService.MyUserProfile.user_id))
            {
                Name.text = ConvertRed("You");
            }
            else
            {
                Name.text = ConvertGray(ViewModel.ChatInfo.Name);
            }
            Message.text = ConvertBlack(ViewModel.ChatInfo.Message);

            if (ViewModel.ChatInfo.CanLike)
            {
                LikeIcon.color = LikeCount.color = ViewModel.ChatInfo.IsLiked ? LikedColor : UnlikedColor;
                LikeCount.text = ViewModel.ChatInfo.LikeCount.ToString();
            }

            LeaderIcon.gameObject.SetActive(ViewModel.ChatInfo.IsLeader);

            if (!string.IsNullOrEmpty(ViewModel.ChatInfo.ProfilePic))
            {
                var picUrl = ViewModel.ChatInfo.ProfilePic;
                // The texture loads asynchronously. The callback assigns it only if the message
                // still has the same picture URL, so a late load for an earlier message can't
                // overwrite the current one.
                WWWTextureLoader.Instance.Load(picUrl, (tex) =>
                {
                    if (ViewModel.ChatInfo.ProfilePic == picUrl)
                        ProfilePic.mainTexture = tex;
                });
            }

            break;
        case ChatType.JOIN_CLUB:
            SetDisplay(ProfilePicContainer.gameObject, false);
            Name.text = ViewModel.ChatInfo.Name;
            Message.text = ConvertRed(ViewModel.ChatInfo.Message);

            if (ViewModel.ChatInfo.CanLike)
            {
                LikeIcon.color = LikeCount.color = ViewModel.ChatInfo.IsLiked ? LikedColor : UnlikedColor;
                LikeCount.text = ViewModel.ChatInfo.LikeCount.ToString();
            }                
            
            SetDisplay(LeaderIcon.gameObject, false);
            break;
        case ChatType.LEAVE_CLUB:
            SetDisplay(ProfilePicContainer.gameObject, false);
            Name.text = ViewModel.ChatInfo.Name;
            Message.text = ConvertRed(ViewModel.ChatInfo.Message);

            if (ViewModel.ChatInfo.CanLike)
            {
                LikeIcon.color = LikeCount.color = ViewModel.ChatInfo.IsLiked ? LikedColor : UnlikedColor;
                LikeCount.text = ViewModel.ChatInfo.LikeCount.ToString();
            }

            SetDisplay(LeaderIcon.gameObject, false);
            break;
        case ChatType.OUTFIT_MESSAGE:
            // When the version controller has outfit sharing disabled, the sender, picture and
            // leader icon are hidden and the text is replaced by an update prompt.
            if (!ViewModel.VersionController.ShareOutfitEnabled) {
                SetDisplay(ProfilePicContainer.gameObject, false);
                Name.text = string.Empty;
                Message.text = ConvertRed("Please update your game to be able to see this item.");
                SetDisplay(LeaderIcon.gameObject, false);
            } else {
                if (!string.IsNullOrEmpty(ViewModel.ChatInfo.UserLevel)) {
                    SetDisplay(LevelContainer, true);
                    Level.text = ViewModel.ChatInfo.UserLevel;
                }

                if (ViewModel.ChatInfo.UserId.Equals(DynamoDBService.MyUserProfile.user_id)) {
                    Name.text = ConvertRed("You");
                } else {
                    Name.text = ConvertGray(ViewModel.ChatInfo.Name);
                }
                Message.text = ConvertBlack(ViewModel.ChatInfo.Message);
                SetDisplay(GotoContainer.gameObject, true);
                if (ViewModel.ChatInfo.CanLike) {
                    LikeIcon.color = LikeCount.color = ViewModel.ChatInfo.IsLiked ? LikedColor : UnlikedColor;
                    LikeCount.text = ViewModel.ChatInfo.LikeCount.ToString();
                }

                LeaderIcon.gameObject.SetActive(ViewModel.ChatInfo.IsLeader);

                if (!string.IsNullOrEmpty(ViewModel.ChatInfo.ProfilePic)) {
                    var picUrl = ViewModel.ChatInfo.ProfilePic;
                    WWWTextureLoader.Instance.Load(picUrl, (tex) => {
                        if (ViewModel.ChatInfo.ProfilePic == picUrl)
                            ProfilePic.mainTexture = tex;
                    });
                }
            }            
            break;
        case ChatType.CHANGE_LEADER:
            SetDisplay(ProfilePicContainer.gameObject, false);
            SetDisplay(LeaderIcon.gameObject, false);
            Message.text = ConvertRed(ViewModel.ChatInfo.Message);
            break;
        case ChatType.BOUTIQUE_MESSAGE:
            SetDisplay(GotoContainer.gameObject, true);
            if (!string.IsNullOrEmpty(ViewModel.ChatInfo.UserLevel))
            {
                SetDisplay(LevelContainer, true);
                Level.text = ViewModel.ChatInfo.UserLevel;
            }

            if (ViewModel.ChatInfo.UserId.Equals(DynamoDBService.MyUserProfile.user_id))
            {
                Name.text = ConvertRed("You");
            }
            else
            {
                Name.text = ConvertGray(ViewModel.ChatInfo.Name);
            }
            Message.text = ConvertBlack(ViewModel.ChatInfo.Message);
            // Boutique messages anchor the message's right edge 5 units left of the thumbnail so
            // the text doesn't run under it.
            Message.rightAnchor.target = ThumbTexture.transform;
            Message.rightAnchor.absolute = -5;
            Message.UpdateAnchors();

            LeaderIcon.gameObject.SetActive(ViewModel.ChatInfo.IsLeader);
            break;
    }

    // All child anchors and the grids and table are refreshed after the layout changes, and the
    // action command is executed again, just as in the first bind.
    foreach (UIWidget w in GetComponentsInChildren<UIWidget>())
    {
        w.UpdateAnchors();
    }

    LeftGrid.repositionNow = true;
    RightTable.repositionNow = true;
    BorderGrid.repositionNow = true;
    ViewModel.CreateActionCommand.Execute();
}
        
/// <summary>
/// Hides by setting scale to zero, so the object stays active and keeps getting updates.
/// </summary>
private void SetDisplay(GameObject go, bool enable)
{
    go.transform.localScale = enable ? Vector3.one : Vector3.zero;
}

private string ConvertRed(string text)
{
    // Wraps the text in an NGUI colour tag that [-] closes; the gray and black versions differ
    // only in the colour code.
    return string.Format("[A80408]{0}[-]", text);
}

private string ConvertGray(string text)
{
    return string.Format("[666666]{0}[-]", text);
}

private string ConvertBlack(string text)
{
    return string.Format("[000000]{0}[-]", text);
}
 
#endregion Event Handlers
}
