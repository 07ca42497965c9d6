/*
 * Turns press and drag callbacks on this object into swipe events. OnDrag keeps a running total
 * per axis that restarts whenever the drag direction flips, and it remembers the latest delta. On
 * release, OnPress checks the horizontal thresholds and then the vertical ones, raises at most one
 * swipe event, and clears all drag state. OnPressDown fires on each press, and OnDraging fires on
 * each drag while pressed.
 */
using UnityEngine;
using System;


public class UIDragDetector : MonoBehaviour
{
	public event Action<float> OnDragUp;
	public event Action<float> OnDragDown;
	public event Action<Vector2> OnDraging;
	public event Action<float> OnDragLeft;
	public event Action<float> OnDragRight;
	public event Action OnPressDown;

	protected bool _isDown;
	protected float _totalDragX;
	protected float _totalDragY;
	protected float _dragX;
	protected float _dragY;
	protected bool _isTriggered;
	/// <summary>
	/// Horizontal threshold, which setDeltaXToSwipe can change. The vertical threshold is fixed at
	/// 100.
	/// </summary>
	protected float _minSwipeValue = 100.0f;

	public float getTotalDragX()
	{
		return _totalDragX;
	}

	public float getTotalDragY()
	{
		return _totalDragY;
	}

	void OnPress(bool isDown)
	{
		_isDown = isDown;

		if (isDown == true) {
						_totalDragX = 0.0f;
						_totalDragY = 0.0f;

			if(OnPressDown != null)
				OnPressDown();

		} else {
						// The horizontal checks use only the last single drag delta, not the
						// total. The vertical checks use the accumulated total but report the last
						// delta. For example, a final x delta of 120 fires OnDragRight(120) even
						// when the vertical total is 300.
						if (!_isTriggered) {
								if (_dragX > _minSwipeValue) {

										if (OnDragRight != null)
												OnDragRight (_dragX);

										_isTriggered = true;

								} else if (_dragX < -1.0f * _minSwipeValue) {

										if (OnDragLeft != null)
									OnDragLeft (_dragX);

										_isTriggered = true;

								} else if (_totalDragY > 100.0f) {

										if (OnDragDown != null)
									OnDragDown (_dragY);

										_isTriggered = true;

								} else if (_totalDragY < -100.0f) {

										if (OnDragUp != null)
									OnDragUp (_dragY);

										_isTriggered = true;
					
								}
						}

						_totalDragX = 0.0f;
						_totalDragY = 0.0f;
						_dragX = 0.0f;
						_dragY = 0.0f;
		}
		_isTriggered = false;
	}

	void OnDrag(Vector2 delta)
	{
		if (_isDown == true)
        {
            // A delta in the opposite direction restarts the total from that delta, while a delta
            // in the same direction adds to it. For example, a total of 50 followed by a delta of
            // -10 gives -10, and 50 followed by 20 gives 70.
            if (_totalDragX > 0)
            {
                if (delta.x > 0)
                {
                    _totalDragX += delta.x;
                }
                else
                {
                    _totalDragX = delta.x;
                }
            }
            else
            {
                if (delta.x > 0)
                {
                    _totalDragX = delta.x;
                }
                else
                {
                    _totalDragX += delta.x;
                }
            }

            if (_totalDragY > 0)
            {
                if (delta.y > 0)
                {
                    _totalDragY += delta.y;
                }
                else
                {
                    _totalDragY = delta.y;
                }
            }
            else
            {
                if (delta.y > 0)
                {
                    _totalDragY = delta.y;
                }
                else
                {
                    _totalDragY += delta.y;
                }
            }



			// Only the most recent delta is kept here, and the release-time horizontal check reads
			// it.
			_dragX = delta.x;
			_dragY = delta.y;

			if(OnDraging != null)
				OnDraging(delta);
		}
	}

	public void setDeltaXToSwipe( int value){
		_minSwipeValue = value;
	}
}
