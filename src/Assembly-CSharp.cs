/*
 * Unity components for a dress-up style UI. They switch an orthographic camera between modes,
 * animate zoom and pan, and capture snapshots. They also page a list, draw a bar graph, show a
 * downloaded portfolio image that can be saved to the gallery, hide an object once it overlaps
 * another collider, and reload the scene after clearing it. The classes do not call each other;
 * each is wired to scene objects through public Inspector fields. Within the camera class,
 * snapshot setup and revert share saved mask and depth fields, and zoom and pan share one tween
 * sequence. Several classes are test harnesses run from the Editor context menu.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Amib.Threading;
using Cirrious.CrossCore;
using DG.Tweening;
using EvdaFen.IO;
using EvdaFen.Services.SaveToGallery;
using EvdaFen.Threading;
using SellaZo.Models.DB;
using SellaZo.Services;
using UnityEngine;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;

public class OrderButtonContainer : MonoBehaviour
{
	public UILabel CatalogIndicatorLabel;

	public UIButton Button;

	public AnimatedOrderButton AnimatedOrderButton;
}

public class OrthographicCameraSetup : MonoBehaviour
{
	public void Start()
	{
	}

	/// <summary>
	/// Sets a full-screen viewport drawn above depth-2 cameras, and frames a smaller area (size
	/// 0.65) offset toward the upper right.
	/// </summary>
	public void ChangeToDialogMode()
	{
		this.Camera.transform.localPosition = new Vector3(0.58f, 0.42f, 0f);
		this.Camera.orthographicSize = 0.65f;
		this.Camera.rect = new Rect(0f, 0f, 1f, 1f);
		this.Camera.depth = 4f;
	}

	public void ChangeToShareOutfitMode()
	{
		// The viewport is horizontally centred: x 0.325 plus half of width 0.35 gives 0.5. It
		// spans 0.09 to 0.99 of the screen height.
		this.Camera.rect = new Rect(0.325f, 0.09f, 0.35f, 0.9f);
		this.Camera.depth = 4f;
	}

	public void ResetCameraSettings()
	{
		this.Camera.depth = 2f;
		// A height of 0.9 from y 0 leaves the top tenth of the screen outside this camera's
		// viewport.
		this.Camera.rect = new Rect(0f, 0f, 1f, 0.9f);
		this.Camera.orthographicSize = 1f;
		this.Camera.transform.localPosition = Vector3.zero;
		this.CharacterRoot.transform.localScale = new Vector3(0.95f, 0.95f, 0.95f);
	}

	/// <summary>
	/// Goes through the GameController singleton's camera, so it affects that instance rather than
	/// necessarily this.Camera. An ortho size of 0.25 shows a quarter of the normal height, and
	/// heeled avatars get a y 0.05 higher.
	/// </summary>
	public void AvatarZoomToFace(bool isHeel)
	{
		GameController.Instance.OrthographicCameraSetup.Camera.orthographicSize = 0.25f;
		if (isHeel)
		{
			GameController.Instance.OrthographicCameraSetup.Camera.transform.localPosition = new Vector3(0.27f, 0.75f, 0f);
		}
		else
		{
			GameController.Instance.OrthographicCameraSetup.Camera.transform.localPosition = new Vector3(0.27f, 0.7f, 0f);
		}
	}

	public void AvatarResetZoom()
	{
		GameController.Instance.OrthographicCameraSetup.Camera.orthographicSize = 1f;
		this.SetupDressupCamera();
	}

	/// <summary>
	/// Chooses the horizontal camera offset by main-camera aspect band. For example, an aspect of
	/// 1.5 falls in the first band and gets x 0.9, while 1.6 gets 0.95. Any aspect outside all four
	/// bands, such as 2.0, gets 1.06.
	/// </summary>
	public void SetupDressupCamera()
	{
		this.CharacterRoot.transform.localScale = new Vector3(DressupCameraScale, DressupCameraScale, DressupCameraScale);
		this.Camera.rect = new Rect(0f, 0f, 1f, 1f);
		float y = 0f;
		this.Camera.depth = 2f;
		if (Camera.main.aspect > 1.49f && Camera.main.aspect < 1.51f)
		{
			this.Camera.transform.localPosition = new Vector3(0.9f, y, 0f);
		}
		else if (Camera.main.aspect > 1.77f && Camera.main.aspect < 1.78f)
		{
			this.Camera.transform.localPosition = new Vector3(0.9f, y, 0f);
		}
		else if (Camera.main.aspect > 1.3f && Camera.main.aspect < 1.34f)
		{
			this.Camera.transform.localPosition = new Vector3(0.9f, y, 0f);
		}
		else if (Camera.main.aspect > 1.58f && Camera.main.aspect < 1.61f)
		{
			this.Camera.transform.localPosition = new Vector3(0.95f, y, 0f);
		}
		else
		{
			this.Camera.transform.localPosition = new Vector3(1.06f, y, 0f);
		}
	}

	/// <summary>
	/// Must be paired with RevertDressupSnapshotCamera, which restores the culling mask and depth
	/// saved here. Calling this twice overwrites the saved values with the snapshot ones.
	/// </summary>
	public void SetupDressupSnapshotCamera()
	{
		this._oldMask = GameController.Instance.OrthographicCameraSetup.Camera.cullingMask;
		this._oldCamDepth = GameController.Instance.OrthographicCameraSetup.Camera.depth;
		this.CharacterRoot.transform.localScale = new Vector3(ContestCameraScale, ContestCameraScale, ContestCameraScale);
		// Builds a bitmask with only the "Dialog" and "UI" layers set, so everything else is
		// culled while the snapshot is taken.
		this.Camera.cullingMask = (1 << LayerMask.NameToLayer("Dialog") | 1 << LayerMask.NameToLayer("UI"));
		this.Camera.depth = 3f;
		this.Camera.transform.localPosition = Vector3.zero;
		this.Camera.rect = new Rect(0f, 0f, 1f, 1f);
	}

	/// <summary>
	/// Restores only the mask and depth. The rect is set to the 0.9-height dressup layout rather
	/// than to any saved value.
	/// </summary>
	public void RevertDressupSnapshotCamera()
	{
		GameController.Instance.OrthographicCameraSetup.Camera.cullingMask = this._oldMask;
		GameController.Instance.OrthographicCameraSetup.Camera.depth = this._oldCamDepth;
		this.Camera.rect = new Rect(0f, 0f, 1f, 0.9f);
		this.CharacterRoot.transform.localScale = new Vector3(DressupCameraScale, DressupCameraScale, DressupCameraScale);
	}

	public void TakeSnapShotWith2Textures(int width, int height, Action<Texture2D, Texture2D> onCaptured = null, Action onCaptureFailed = null)
	{
		base.StartCoroutine(this.TakeSnapShotWithTextures(width, height, onCaptured, onCaptureFailed));
	}

	/// <summary>
	/// Waits two frames so earlier camera and scale changes have been rendered before capturing. It
	/// then renders the same frame twice into a temporary render texture, once on a black
	/// background and once on a white one. The callback receives the white copy first and the black
	/// copy second. Both the inner and outer catch log the error and invoke onCaptureFailed.
	/// </summary>
	public IEnumerator TakeSnapShotWithTextures(int width, int height, Action<Texture2D, Texture2D> onCaptured = null, Action onCaptureFailed = null)
	{
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		try
		{
			CameraClearFlags oldClearFlag = this.Camera.clearFlags;
			this.Camera.clearFlags = CameraClearFlags.SolidColor;
			try
			{
				RenderTexture captureTexture = RenderTexture.GetTemporary(width, height, 24, RenderTextureFormat.ARGB32);
				if (captureTexture != null)
				{
					RenderTexture previousTarget = this.Camera.targetTexture;
					this.Camera.targetTexture = captureTexture;
					this.Camera.targetTexture.antiAliasing = 8;
					RenderTexture previousActive = RenderTexture.active;
					RenderTexture.active = this.Camera.targetTexture;
					this.Camera.backgroundColor = Color.black;
					this.Camera.Render();
					Texture2D blackBG = new Texture2D(width, height, TextureFormat.ARGB32, false);
					blackBG.ReadPixels(new Rect(0f, 0f, blackBG.width, blackBG.height), 0, 0);
					blackBG.Apply();
					this.Camera.backgroundColor = Color.white;
					this.Camera.Render();
					Texture2D whiteBG = new Texture2D(width, height, TextureFormat.ARGB32, false);
					whiteBG.ReadPixels(new Rect(0f, 0f, whiteBG.width, whiteBG.height), 0, 0);
					whiteBG.Apply();
					// Restores the previous target, the active render texture and the clear flags,
					// and releases the temporary texture. This happens only on success; an
					// exception thrown earlier skips these restores.
					this.Camera.targetTexture = previousTarget;
					RenderTexture.ReleaseTemporary(captureTexture);
					RenderTexture.active = previousActive;
					this.Camera.clearFlags = oldClearFlag;
					if (onCaptured != null)
					{
						onCaptured(whiteBG, blackBG);
					}
				}
			}
			catch (Exception ex)
			{
				Debug.LogError("Capture error:" + ex.Message);
				if (onCaptureFailed != null)
				{
					onCaptureFailed();
				}
			}
		}
		catch (Exception ex)
		{
			Debug.LogError("Capture error:" + ex.Message);
			if (onCaptureFailed != null)
			{
				onCaptureFailed();
			}
		}
		yield break;
	}

	public void SetZoom(int zoomLevel, Action cb, int index = 0)
	{
		// An index of 0 picks the first child of CharacterRoot. Any other value picks the last
		// child, not the child at that index.
		this._body = this.CharacterRoot.GetChild((index != 0) ? (this.CharacterRoot.childCount - 1) : index);
		if (this._body == null)
		{
			return;
		}
		if (this._sequence != null)
		{
			// Kill(true) completes the running tween first, so the body jumps to that tween's end
			// values before the new animation starts from them.
			this._sequence.Kill(true);
		}
		Vector3 targetPosition = Vector3.zero;
		Vector3 targetScale = Vector3.one;
		// Both position and scale tween over 0.5 s in parallel. Level 1 scales by 2.2 and drops y
		// by 2.15; level 2 scales by 4 and drops y by 5.3. Unknown levels fall back to the default
		// zero position and unit scale.
		switch (zoomLevel)
		{
		case 0:
			targetPosition = Vector3.zero;
			targetScale = Vector3.one;
			break;
		case 1:
			targetPosition = new Vector3(0f, -2.15f, 0f);
			targetScale = new Vector3(2.2f, 2.2f, 2.2f);
			break;
		case 2:
			targetPosition = new Vector3(0f, -5.3f, 0f);
			targetScale = new Vector3(4f, 4f, 4f);
			break;
		}
		this._sequence = DOTween.Sequence();
		this._sequence.Insert(0f, DOTween.To(() => this._body.transform.localPosition, delegate(Vector3 x)
		{
			this._body.transform.localPosition = x;
		}, targetPosition, 0.5f));
		this._sequence.Insert(0f, DOTween.To(() => this._body.transform.localScale, delegate(Vector3 x)
		{
			this._body.transform.localScale = x;
		}, targetScale, 0.5f));
		this._sequence.AppendCallback(delegate()
		{
			if (cb != null)
			{
				cb();
			}
		});
		this._sequence.Play<Sequence>();
	}

	/// <summary>
	/// Only acts at zoom level 1. Pan 0 matches the zoom-1 resting y of -2.15, pan 1 is halfway at
	/// -1.075, and pan 2 is 0. Any other pan level also tweens to 0.
	/// </summary>
	public void SetPan(int zoomLevel, int panLevel, Action cb)
	{
		if (zoomLevel != 1)
		{
			return;
		}
		this._body = this.CharacterRoot.GetChild(0);
		if (this._body == null)
		{
			return;
		}
		if (this._sequence != null)
		{
			this._sequence.Kill(true);
		}
		Vector3 targetPosition = Vector3.zero;
		switch (panLevel)
		{
		case 0:
			targetPosition = new Vector3(0f, _maxPanY, 0f);
			break;
		case 1:
			targetPosition = new Vector3(0f, -1.075f, 0f);
			break;
		case 2:
			targetPosition = new Vector3(0f, 0f, 0f);
			break;
		}
		this._sequence = DOTween.Sequence();
		this._sequence.Insert(0f, DOTween.To(() => this._body.transform.localPosition, delegate(Vector3 x)
		{
			this._body.transform.localPosition = x;
		}, targetPosition, 0.5f));
		this._sequence.AppendCallback(delegate()
		{
			if (cb != null)
			{
				cb();
			}
		});
		this._sequence.Play<Sequence>();
	}

	public void KillAnimations()
	{
		if (this._sequence != null)
		{
			// Unlike zoom and pan, Kill(false) stops the tween where it is, leaving the body
			// mid-animation, and the completion callback does not run.
			this._sequence.Kill(false);
		}
	}

	[ContextMenu("Test Snapshpot")]
	public void DoSnapshot()
	{
		this.TakeSnapShotWith2Textures(0x100, 0x100, null, null);
	}

	public Camera Camera;

	public Transform CharacterRoot;

	public const float ContestCameraScale = 1.03f;

	public const float DressupCameraScale = 1f;

	private int _oldMask;

	private Vector3 _oldCamPos;

	private float _oldCamDepth;

	private Vector3 _oldCharPos;

	private Vector3 _oldCharScale;

	private Quaternion _oldRotation;

	protected Sequence _sequence;

	private const float _maxPanY = -2.15f;

	private Transform _body;
}

public class PageContainer : MonoBehaviour
{
	/// <summary>
	/// Init must be called before either button is clicked, because paging reads _List through
	/// MaxPage.
	/// </summary>
	private void Start()
	{
		EventDelegate.Add(this.PreviousBtn.onClick, new EventDelegate.Callback(this.OnPreviourBtnClicked));
		EventDelegate.Add(this.NextBtn.onClick, new EventDelegate.Callback(this.OnNextBtnClicked));
	}

	private void OnNextBtnClicked()
	{
		// Guarded so CurrentPage stays below MaxPage. The UI refreshes even when the page did not
		// change.
		if (this.CurrentPage + 1 < this.MaxPage)
		{
			this._OnPageChanged(this.GetPageList(++this.CurrentPage));
		}
		this.UpdateUI();
	}

	private void OnPreviourBtnClicked()
	{
		if (this.CurrentPage > 0)
		{
			this._OnPageChanged(this.GetPageList(--this.CurrentPage));
		}
		this.UpdateUI();
	}

	private void UpdateUI()
	{
		this.NextBtn.gameObject.SetActive(this.CurrentPage + 1 != this.MaxPage);
		this.PreviousBtn.gameObject.SetActive(this.CurrentPage != 0);
		this.Details.text = string.Format(this.Format, this.CurrentPage + 1, this.MaxPage);
	}

	/// <summary>
	/// Clamps toPage into range; with an empty list, MaxPage is 0 and CurrentPage becomes Max(-1,
	/// 0) = 0. The callback fires immediately with the starting page's items.
	/// </summary>
	public void Init<T>(T list, Action<object> onPageChanged, int toPage = 0) where T : IList
	{
		this._List = list;
		this._OnPageChanged = onPageChanged;
		if (toPage >= this.MaxPage)
		{
			this.CurrentPage = Mathf.Max(this.MaxPage - 1, 0);
		}
		else
		{
			this.CurrentPage = toPage;
		}
		this._OnPageChanged(this.GetPageList(this.CurrentPage));
		this.UpdateUI();
	}

	/// <summary>
	/// Returns a new list holding a slice of _List. For example, with 13 items at 6 per page, page
	/// 2 gives start 12 and end 18, and stop is clamped to 13, so it returns one item. A page past
	/// the end returns an empty list.
	/// </summary>
	public IList GetPageList(int page)
	{
		List<object> pageItems = new List<object>();
		int start = page * this.ElementPerPage;
		int end = start + this.ElementPerPage;
		int count = this._List.Count;
		int stop = count;
		if (count > end)
		{
			stop = end;
		}
		for (int i = start; i < stop; i++)
		{
			pageItems.Add(this._List[i]);
		}
		return pageItems;
	}

	/// <summary>
	/// Ceiling division that also stores the result in Max as a side effect. For 13 items at 6 per
	/// page, 13 / 6 = 2 with remainder 1, so it returns 3.
	/// </summary>
	public int MaxPage
	{
		get
		{
			int pageCount = this._List.Count / this.ElementPerPage;
			if ((float)this._List.Count % (float)this.ElementPerPage > 0f)
			{
				pageCount++;
			}
			this.Max = pageCount;
			return pageCount;
		}
	}

	public int CurrentPage;

	public int Max;

	public int ElementPerPage = 6;

	public UILabel Details;

	public string Format = "{0}/{1}";

	public UIButton PreviousBtn;

	public UIButton NextBtn;

	private Action<object> _OnPageChanged;

	private IList _List;
}

public class PrefabPerformanceTester : MonoBehaviour
{
	private void Start()
	{
	}

	private void Update()
	{
	}

	[ContextMenu("InstantiatePrefab")]
	public void InstantiateTestPrefab()
	{
		// The timed loop builds a FurnitureViewModel as well as a prefab instance, so the logged
		// milliseconds cover both.
		if (this.PrefabForTest != null)
		{
			Stopwatch stopwatch = new Stopwatch();
			stopwatch.Start();
			for (int i = 0; i < this.Count; i++)
			{
				FurnitureViewModel furnitureViewModel = new FurnitureViewModel(null, null);
				UnityEngine.Object.Instantiate(this.PrefabForTest);
			}
			stopwatch.Stop();
			Debug.Log("Instantiate time:" + stopwatch.ElapsedMilliseconds);
		}
	}

	public GameObject PrefabForTest;

	public int Count;
}

public class ProducerConsumerTester : MonoBehaviour
{
	/// <summary>
	/// Lazily creates one pool with 1 to 4 worker threads, a 10 s idle timeout and lowest thread
	/// priority. Work-item exceptions are routed to Debug.LogException.
	/// </summary>
	private SmartThreadPool STP
	{
		get
		{
			if (this._stp == null)
			{
				STPStartInfo stpstartInfo = new STPStartInfo();
				stpstartInfo.IdleTimeout = 10000;
				stpstartInfo.MaxWorkerThreads = 4;
				stpstartInfo.MinWorkerThreads = 1;
				stpstartInfo.ThreadPriority = System.Threading.ThreadPriority.Lowest;
				this._stp = new SmartThreadPool(stpstartInfo);
				this._stp.ExceptionDelegate += new SmartThreadPool.ExceptionHandlerDelegate(Debug.LogException);
			}
			return this._stp;
		}
	}

	private void Start()
	{
	}

	private void Update()
	{
	}

	/// <summary>
	/// Runs on its own thread. It waits on the queue lock until a producer pulses, then drains the
	/// whole queue in one locked pass and counts the batch. It sleeps up to 5 s outside the lock so
	/// producers can keep enqueuing. A null entry acts as the stop sentinel. Exit is only rechecked
	/// between batches, so StopConsumer's null is what wakes a waiting consumer.
	/// </summary>
	public void ConsumerThreadEntry()
	{
		while (!this.Exit)
		{
			bool stopRequested = false;
			Debug.Log("Acquiring the lock");
			int count = 0;
			Action action;
			lock (this._queueLock)
			{
				// The loop is needed because Monitor.Wait can return while the queue is still
				// empty, so the count is rechecked after each wake.
				while (this._actions.Count == 0)
				{
					Monitor.Wait(this._queueLock);
				}
				count = this._actions.Count;
				while (this._actions.Count > 0)
				{
					action = this._actions.Dequeue();
					if (action == null)
					{
						stopRequested = true;
						break;
					}
				}
			}
			if (stopRequested)
			{
				break;
			}
			Debug.Log("Doing work:" + count);
			global::System.Random random = new global::System.Random();
			Thread.Sleep(random.Next(5000));
		}
		Debug.Log("Observer thread exited!!");
	}

	[ContextMenu("Start Producers")]
	public void StartProducers()
	{
		// Queues 200 pool items. Each sleeps up to 1 s, then enqueues under the lock and pulses
		// the consumer. The local j captures each iteration's own value for the logged action.
		for (int i = 0; i < 200; i++)
		{
			int j = i;
			this.STP.QueueWorkItem(new Action(delegate()
			{
				global::System.Random random = new global::System.Random();
				Thread.Sleep(random.Next(1000));
				lock (this._queueLock)
				{
					this._actions.Enqueue(delegate()
					{
						Debug.Log("Task action:" + j);
					});
					Monitor.Pulse(this._queueLock);
				}
			}));
		}
	}

	[ContextMenu("Start Consumer")]
	public void StartConsumer()
	{
		this.Exit = false;
		Thread thread = new Thread(new ThreadStart(this.ConsumerThreadEntry));
		thread.Name = "Observer";
		thread.Start();
		thread.IsBackground = false;
	}

	[ContextMenu("Stop Consumer")]
	public void StopConsumer()
	{
		// Setting Exit alone would not wake a consumer blocked in Monitor.Wait. The null enqueue
		// plus Pulse does.
		this.Exit = true;
		lock (this._queueLock)
		{
			this._actions.Enqueue(null);
			Monitor.Pulse(this._queueLock);
		}
	}

	private SmartThreadPool _stp;

	private object _queueLock = new object();

	private Queue<Action> _actions = new Queue<Action>();

	private bool Exit;
}

public class RenderTextureReader : MonoBehaviour
{
	private void Start()
	{
	}

	private void Update()
	{
	}

	public Texture2D GetTexture()
	{
		return this.TheTexture;
	}

	[ContextMenu("ReadAndSave")]
	public void ReadAndSave()
	{
		this.QuadMaterial.SetTexture("_MainTex", this.TheBaseSkinTexture);
		this.TheCamera.Render();
		this.TheTexture = new Texture2D(this.TheCamera.pixelWidth, this.TheCamera.pixelHeight, TextureFormat.RGB24, false);
		if (this.TheTexture != null)
		{
			RenderTexture.active = (RenderTexture)this.RTTexture;
			this.TheTexture.ReadPixels(new Rect(0f, 0f, this.RTTexture.width, this.RTTexture.height), 0, 0);
			this.TheTexture.Apply();
		}
	}

	public Texture RTTexture;

	public Camera TheCamera;

	public Texture2D TheBaseSkinTexture;

	public Material QuadMaterial;

	private Texture2D TheTexture;
}

public class RestartScene : MonoBehaviour
{
	/// <summary>
	/// Destroy is deferred to the end of the frame, so the other objects disappear over the
	/// following frames and Update watches for that.
	/// </summary>
	private void Start()
	{
		foreach (UnityEngine.Object obj in UnityEngine.Object.FindObjectsOfType(typeof(GameObject)))
		{
			if (obj != base.gameObject)
			{
				UnityEngine.Object.Destroy(obj);
			}
		}
	}

	/// <summary>
	/// Counts GameObjects every frame. Once only this object remains, it reloads the active scene
	/// once; IsLoadingScene prevents repeated loads while the load is pending.
	/// </summary>
	private void Update()
	{
		int objectCount = 0;
		foreach (UnityEngine.Object obj in UnityEngine.Object.FindObjectsOfType(typeof(GameObject)))
		{
			objectCount++;
		}
		if (objectCount == 1 && !this.IsLoadingScene)
		{
			this.IsLoadingScene = true;
			Debug.Log("RestartScene NOW!");
			SceneManager.LoadScene(SceneManager.GetActiveScene().name, LoadSceneMode.Single);
		}
	}

	private bool IsLoadingScene;
}

public class SalesGraph : MonoBehaviour
{
	/// <summary>
	/// Does nothing unless both arrays match the bar count exactly. Bar height scales against the
	/// vertical line sprite's width minus the crown reserve. For example, a width of 230 with a
	/// reserve of 30 gives 200, so a value of 50 against a max of 100 draws 100 pixels tall.
	/// </summary>
	public void GenerateGraph(string[] tags, int[] values, int silverCrownIndex, int goldCrownIndex, bool highlightToday = false)
	{
		if (tags == null || values == null)
		{
			return;
		}
		if (tags.Length != this.SalesGraphBars.Length || values.Length != this.SalesGraphBars.Length)
		{
			return;
		}
		float maxValue = Mathf.Max(values);
		float maxBarHeight = this.ImageVertialLine.width - this.ReservedSpaceForCrown;
		int crownIndex = 0;
		bool showCrown = false;
		// The loop runs from the last bar to the first, so crownIndex ends on the lowest index
		// whose value equals the maximum. If every value is 0, no ratio reaches 1 and crownIndex
		// stays 0.
		for (int i = this.SalesGraphBars.Length - 1; i >= 0; i--)
		{
			this.SalesGraphBars[i].ImageGrown.gameObject.SetActive(false);
			float heightRatio = (maxValue > 0f) ? ((float)values[i] / maxValue) : 0f;
			this.SalesGraphBars[i].ImageBar.height = (int)(maxBarHeight * heightRatio);
			this.SalesGraphBars[i].LabelTag.text = tags[i];
			// With highlightToday set, every bar whose tag lacks "today" (ignoring case) is greyed
			// out.
			if (highlightToday && !this.SalesGraphBars[i].LabelTag.text.ToLower().Contains("today"))
			{
				this.SalesGraphBars[i].ImageBar.color = new Color(0.4f, 0.4f, 0.4f);
			}
			if (i == goldCrownIndex)
			{
				showCrown = true;
			}
			if (heightRatio == 1f)
			{
				crownIndex = i;
			}
		}
		// The gold crown shows only when goldCrownIndex is a valid bar index. It is placed on the
		// highest bar, which need not be the bar at goldCrownIndex.
		if (showCrown)
		{
			this.SalesGraphBars[crownIndex].ImageGrown.gameObject.SetActive(true);
			this.SalesGraphBars[crownIndex].ImageGrown.spriteName = "crown_gold";
		}
	}

	public SalesGraphBar[] SalesGraphBars;

	public UISprite ImageVertialLine;

	public UISprite ImageHorizontalLine;

	public int ReservedSpaceForCrown = 30;
}

public class SalesGraphBar : MonoBehaviour
{
	public UILabel LabelTag;

	public UISprite ImageBar;

	public UISprite ImageGrown;
}

public class SceneUtils : MonoBehaviour
{
	private void Start()
	{
	}

	private void Update()
	{
	}

	[ContextMenu("Check")]
	private void Check()
	{
		BaseGridController[] controllers = UnityEngine.Object.FindObjectsOfType<BaseGridController>();
		if (controllers != null)
		{
			Debug.Log("Object count:" + controllers.Length);
			for (int i = 0; i < controllers.Length; i++)
			{
				Debug.Log("Game Object:" + controllers[i].gameObject.name, controllers[i].gameObject);
			}
		}
		else
		{
			Debug.Log("No such controller in scene!!");
		}
	}
}

public class ScreenBlocker : MonoBehaviour
{
	private void Start()
	{
	}

	private void Update()
	{
	}

	public UIPanel Panel;

	public UIButton Button;
}

public class SelectedPorfolioContainer : MonoBehaviour
{
	/// <summary>
	/// Resolves the gallery service from the MvvmCross IoC container on first use and caches it.
	/// </summary>
	public ISaveToGalleryService GalleryService
	{
		get
		{
			if (this._galleryService == null)
			{
				this._galleryService = Mvx.Resolve<ISaveToGalleryService>();
			}
			return this._galleryService;
		}
	}

	private void Start()
	{
		this.Container.gameObject.SetActive(false);
		EventDelegate.Add(this.CloseBtn.onClick, new EventDelegate.Callback(this.OnClose));
		EventDelegate.Add(this.DownloadBtn.onClick, new EventDelegate.Callback(this.OnDownload));
	}

	private void Update()
	{
	}

	/// <summary>
	/// The contest flags are checked in order, and the first one that is true picks the icon. If
	/// none is set, the sprite keeps its previous name. The download button stays hidden until the
	/// texture arrives.
	/// </summary>
	public void Init(string title, string rank, string score, string texturePath, Contest contest)
	{
		this.Container.gameObject.SetActive(true);
		this.TitleLabel.text = title;
		if (contest.IsFashionContest)
		{
			this.ImageContestType.spriteName = "category_dresses";
		}
		else if (contest.IsBoutiqueContest)
		{
			this.ImageContestType.spriteName = "icon_boutique_contest";
		}
		else if (contest.IsMakeupContest)
		{
			this.ImageContestType.spriteName = "icon_makeup_contest";
		}
		else if (contest.IsDailyContest)
		{
			this.ImageContestType.spriteName = "show";
		}
		this.RankLabel.text = rank;
		this.ScoreLabel.text = score;
		this.LoadingIcon.SetActive(true);
		this.DownloadBtn.gameObject.SetActive(false);
		WWWTextureLoader.Instance.Load(this.TexturePath = texturePath, new Action<Texture2D>(this.OnTextureLoaded));
	}

	private void OnTextureLoaded(Texture2D texture2d)
	{
		// Unity overloads equality, so a destroyed component compares equal to null. This stops a
		// late load callback from touching destroyed widgets.
		if (this != null)
		{
			this.Texture.mainTexture = texture2d;
			this.LoadingIcon.SetActive(false);
			this.DownloadBtn.gameObject.SetActive(true);
		}
	}

	private void OnClose()
	{
		this.Texture.mainTexture = null;
		this.Container.gameObject.SetActive(false);
	}

	private void OnDownload()
	{
		// Requires a displayed texture. It fetches the raw image bytes for TexturePath through
		// ContestService on the main-thread dispatcher and saves them when the fetch finishes.
		// OnDownloadClicked fires right away, before the save completes.
		if (this.Texture != null && this.Texture.mainTexture != null)
		{
			UIThreadDispatcher.Instance.EnqueueOnMainThread(ContestService.LoadImageAsyncEnumerator(0, this.TexturePath, delegate(int rid, bool success, byte[] rawData)
			{
				this.SaveToGallery(rawData);
			}));
			if (this.OnDownloadClicked != null)
			{
				this.OnDownloadClicked(this);
			}
		}
	}

	private void Destroy()
	{
		WWWTextureLoader.Instance.Unload(this.TexturePath);
	}

	private void SaveToGallery(byte[] rawData)
	{
		// The file name joins the title, with spaces turned into underscores, and the milliseconds
		// since DateTime.MinValue, so repeated saves of one title get distinct names.
		string temporaryPath = StoragePath.Instance.GetTemporaryPath(new string[]
		{
			string.Format("Porfolio_{0}_{1}.jpg", this.TitleLabel.text.Replace(" ", "_"), DateTime.UtcNow.Subtract(DateTime.MinValue).TotalMilliseconds)
		});
		File.WriteAllBytes(temporaryPath, rawData);
		this.GalleryService.SaveImageToPhotoAlbum(temporaryPath);
	}

	/// <summary>
	/// Unlike the close button, which only runs OnClose, this also raises OnCloseClicked.
	/// </summary>
	public void Close()
	{
		this.OnClose();
		if (this.OnCloseClicked != null)
		{
			this.OnCloseClicked(this);
		}
	}

	public GameObject Container;

	public GameObject LoadingIcon;

	public UIButton CloseBtn;

	public UIButton DownloadBtn;

	public UILabel TitleLabel;

	public UILabel RankLabel;

	public UILabel ScoreLabel;

	public UISprite ImageContestType;

	public UITexture Texture;

	public Action<SelectedPorfolioContainer> OnDownloadClicked;

	public Action<SelectedPorfolioContainer> OnCloseClicked;

	private string TexturePath;

	private ISaveToGalleryService _galleryService;
}

public class SelfHideBehaviour : MonoBehaviour
{
	/// <summary>
	/// Each enable adds another handler. The delegate mainly serves as an "armed" flag that Update
	/// checks and CheckAndDisableSelf clears.
	/// </summary>
	private void OnEnable()
	{
		if (this.MyCollider == null)
		{
			this.MyCollider = base.GetComponent<BoxCollider>();
		}
		this.FindHer();
		this.CheckCollisionAction += delegate(Collider collider)
		{
			this.CheckAndDisableSelf(collider);
		};
	}

	private void FindHer()
	{
		if (this.HerCollider == null && BaseGridSystem.Instance != null)
		{
			this.HerCollider = BaseGridSystem.Instance.Collider;
		}
	}

	/// <summary>
	/// Uses axis-aligned bounds, so boxes can count as overlapping by their bounds even when the
	/// rotated colliders do not touch. On overlap it hides this object and disarms the check until
	/// the next enable.
	/// </summary>
	private void CheckAndDisableSelf(Collider collider)
	{
		if (this.MyCollider.bounds.Intersects(collider.bounds))
		{
			base.gameObject.SetActive(false);
			this.CheckCollisionAction = null;
		}
	}

	private void Start()
	{
	}

	/// <summary>
	/// FindHer runs after the check, so a collider found this frame is first tested in the next
	/// Update.
	/// </summary>
	private void Update()
	{
		if (this.MyCollider != null && this.CheckCollisionAction != null && this.HerCollider != null)
		{
			this.CheckAndDisableSelf(this.HerCollider);
		}
		this.FindHer();
	}

	public BoxCollider MyCollider;

	public BoxCollider HerCollider;

	private Action<Collider> CheckCollisionAction;
}

public class ShaderBinaryBlend : MonoBehaviour
{
	public enum Quality
	{
		R64,
		R128,
		R256,
		R512,
		R1024,
		R2048,
		R4096
	}

	public enum Colorbits
	{
		ARGB,
		RGB565,
		Default
	}
}
