/*
 * Snaps a UIScrollView to whole pages when a drag ends and reports page changes. On
 * onDragFinished, the panel's local position is divided by PageSize to find the nearest page, and
 * leftover momentum can push the result one page further. MoveToPage clamps the result and springs
 * the panel there. When the page actually changes, functionName is sent with the new page to
 * eventReceiver, or to this object if no receiver is set.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
[AddComponentMenu("NGUIExtensions/Interaction/UIScrollView Pager")]
public class UIScrollViewPager : MonoBehaviour {

	public string functionName = string.Empty;
	public GameObject eventReceiver;
	public UIScrollView UIScrollViewPanel;
    public Vector2 PageSize = Vector2.zero;
    public GameObject Container;
    public Vector2 CurrentPage = Vector2.zero;
    private Transform mTrans;
    private Plane mPlane;
    private Vector3 mLastPos = Vector3.zero;
    void Start() {
        if (UIScrollViewPanel == null) {
            UIScrollViewPanel = NGUITools.FindInParents<UIScrollView>(gameObject);
        }

        if (UIScrollViewPanel != null) {
            UIScrollViewPanel.onDragFinished += OnDragFinished;
        }
    }

    private void OnDragFinished() {
        if (!enabled) {
            return;
        }

        if (UIScrollViewPanel == null) {
            return;
        }

        var localPos = UIScrollViewPanel.transform.localPosition;
        var targetPage = Vector2.zero;

        float pageNum;
        if (PageSize.x > 0) {
            pageNum = -(localPos.x / PageSize.x);
            // Adding 0.5 to the magnitude before the int cast rounds to the nearest page, away
            // from zero: localPos.x -250 with PageSize.x 100 gives 2.5, then 3.0, so page 3. X is
            // negated and y is not, matching the signs MoveToPage uses to build positions.
            pageNum = Math.Sign(pageNum) * (Math.Abs(pageNum) + 0.5f);
            targetPage.x += (int)pageNum;
        }

        if (PageSize.y > 0) {
            pageNum = (localPos.y / PageSize.y);
            pageNum = Math.Sign(pageNum) * (Math.Abs(pageNum) + 0.5f);
            targetPage.y += (int)pageNum;
        }

        var momentum = UIScrollViewPanel.currentMomentum;

        // If rounding lands back on the current page but momentum is still above 0.1, the page
        // steps one further, against the momentum's sign on x and with it on y.
        if (targetPage.x == CurrentPage.x && Math.Abs(momentum.x) > 0.1f) {
            targetPage.x += (-Math.Sign(momentum.x));
        }

        if (targetPage.y == CurrentPage.y && Math.Abs(momentum.y) > 0.1f) {
            targetPage.y += (Math.Sign(momentum.y));
        }

        MoveToPage(targetPage);
    }

	/// <summary>
	/// Move to targetPage
	/// </summary>
	/// <param name="targetPage">Target page.</param>
	public void MoveToPage(Vector2 targetPage) {
		if (targetPage.x < 0) {
			targetPage.x = 0;
		}

		if (targetPage.y < 0) {
			targetPage.y = 0;
		}

        int max;
        if (Container != null) {
            // Both axes share one bound, the Container's child count minus 1, so 5 children allow
            // pages 0 to 4 on either axis; without a Container only the lower bound of 0 applies.
            max = Container.transform.childCount - 1;
            if (max < 0) max = 0;

            if (targetPage.x > max) {
                targetPage.x = max;
            }
            if (targetPage.y > max) {
                targetPage.y = max;
            }
        }

        // The spring starts even when the page is unchanged, which pulls a partly dragged panel
        // back onto the current page.
        var springStrength = 13f;
        var position = new Vector3();
        position.x = targetPage.x * -PageSize.x;
		position.y = targetPage.y * PageSize.y;
        position.z = UIScrollViewPanel.transform.localPosition.z;
        UIScrollViewPanel.currentMomentum = Vector2.zero;
        SpringPanel.Begin(UIScrollViewPanel.gameObject, position, springStrength);

        // The message goes out only on a real change, and CurrentPage is updated first so a
        // receiver reading it sees the new page.
        if (CurrentPage == targetPage) {
            return;
        }

        CurrentPage = targetPage;

        if (string.IsNullOrEmpty(functionName)) {
            return;
        }

        if (eventReceiver == null) {
            eventReceiver = gameObject;
        }

        // With DontRequireReceiver, a receiver that lacks the method is skipped without an error.
        eventReceiver.SendMessage(functionName, CurrentPage, SendMessageOptions.DontRequireReceiver);
	}
}
