/*
 * Wraps a loaded model or image in a fixed three-level hierarchy (Root, Container, Positioner),
 * then prepares it for the editor: renderers, animation states, locators, materials and UID
 * components. The constructor picks the hierarchy layout by file extension and must finish before
 * any other member is used, since nearly every method reads Root. Renderer bounds are cached in
 * _RendererBounds by CalculateRenderBounds, and collider fitting, size adjustment and spot-grid
 * generation read that cached value. Spot markers are kept in a boolean grid with an empty border,
 * and are rebuilt as "Spot_NN" children of Root. Rugs and wall stickers get a generated quad mesh
 * in place of their source geometry.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using VoxelBusters.RuntimeSerialization;

/// <summary>
/// Holds references into one editor object's hierarchy plus cached per-object data; instances are
/// not Unity components and do not own a GameObject of their own apart from the hierarchy built in
/// the constructor.
/// </summary>
public class ElvoriaGameObject
{
	/*
	 *  Availabe shaders
	 */
	public static readonly Shader DefaultShader = Shader.Find("Legacy Shaders/Diffuse");
	/// <summary>
	/// Shader.Find returns null when the shader is not included in the build, so these fields can
	/// be null at runtime; the last three look up the same shader name.
	/// </summary>
	public static readonly Shader TransparentShader = Shader.Find("Unlit/Transparent");
	public static readonly Shader WallStickerShader = Shader.Find("Unlit/Transparent");
	public static readonly Shader RugShader = Shader.Find("Unlit/Transparent");
	/// <summary>
	/// Filled once on first read of TagList and reused afterwards.
	/// </summary>
	private static List<string> _TagList;
	/// <summary>
	/// Filled once on first read of CreateMeshTagList and reused afterwards.
	/// </summary>
	private static List<string> _CreateMeshTagList;

	/// <summary>
	/// Built lazily from the enum's names in declaration order; the same list instance is returned
	/// on every call, so changes a caller makes to it are seen by every other caller.
	/// </summary>
	public static List<string> TagList
	{
		get
		{
			if (null == _TagList)
			{
				_TagList = new List<string>();

				foreach (string data in Enum.GetNames(typeof(ElvoriaGameObjectTag)))
				{
					_TagList.Add(data);
				}
			}
			return _TagList;
		}
	}

	/// <summary>
	/// Holds only the rug and wallstickers tags, which are the two tags CreateMesh builds a mesh
	/// for.
	/// </summary>
	public static List<string> CreateMeshTagList
	{
		get
		{
			if (null == _CreateMeshTagList)
			{
				_CreateMeshTagList = new List<string>();
				_CreateMeshTagList.Add(ElvoriaGameObjectTag.rug.ToString());
				_CreateMeshTagList.Add(ElvoriaGameObjectTag.wallstickers.ToString());
			}
			return _CreateMeshTagList;
		}
	}

	/*
		Basic data and component of the gameobject
	 */
	State _State;                               // Current state of the whole gameobject. Includes all the components
	
	/// <summary>
	/// Returns the value last passed to OnStateChanged, or the field's default until that has been
	/// called.
	/// </summary>
	public State State                          // Current state of the whole gameobject. Includes all the components
	{
		get { return GetState(); }
	}
	/// <summary>
	/// Its Extension decides the hierarchy layout chosen in the constructor; when no PathInfo is
	/// given, one is built from an empty string.
	/// </summary>
	public PathInfo OrginalPathInfo;                      // The original pathinfo - that is the path to the file and some more (check out the PathInfo) 

	/// <summary>
	/// In every constructor branch Root is the top object, Container its child and Positioner the
	/// Container's child.
	/// </summary>
	public GameObject Root;                     // Container of the rootobjects e.g. Root
	public GameObject Container;                // Container with the objects in it: the mesh data is behind this object
	
	// Object whit the mesh data behind
	public GameObject Positioner;                // Object with the object in it: the mesh data is behind this object

	// Every mesh rendered of the object behind this gameobject
	public MeshRenderer[] MeshRendererAry;

	// Correct transform of the gameobject (important because of the locators of the editor)
	public List<GameObject> LocatorList;

	//	Locators 
	public List<GameObject> LocatorPointList;

	public FileType FileType;                   	// Type of the source file e.g. FileType.FGO or FileType.OBJ

	/// <summary>
	/// Set only when GetTouchCollider creates a new collider; an existing collider found there is
	/// returned but not stored here.
	/// </summary>
	public BoxCollider TouchCollider;           	// Collider from editor

	public Animation[] AnimationList;           	// List with all animations available in the gameobject
	/// <summary>
	/// Keyed by every entry of AnimationList; PlayAnimation and ResetAnimation index it with those
	/// same keys.
	/// </summary>
	public Dictionary<Animation, List<AnimationState>> AnimationNameList; // Name of aninmaiton available for the gameobject

	/*
	 Components to handle coloring of the objecst 
	 */
	private ExtraData _ExtraData;
	public ExtraData ExtraData
	{
		// Resolves in three steps: the cached reference, then the first ExtraData under Root, then
		// a new one added to Root. While Root exists it therefore never returns null, and the
		// first read can change the hierarchy.
		get { return _ExtraData == null ? (_ExtraData = Root.GetComponentInChildren<ExtraData>()) == null ? _ExtraData = Root.AddComponent<ExtraData>() : _ExtraData : _ExtraData; }
	}

	/*
		Tag and Name of the gameobject that helps the Editor the handle the different objects.
	 */
	public ElvoriaGameObjectTag Tag
	{
		// Reading Tag goes through ExtraData, so the first read may add an ExtraData component to
		// Root.
		get { return this.ExtraData == null ? ElvoriaGameObjectTag.none : this.ExtraData.Tag; }
		set {
			Debug.Log ("Tag: " + value);
			this.ExtraData.Tag = value;
		}
	}

	public string Name
	{
		get { return Root.name; }
		// Renames all three hierarchy levels so they keep a matching name; the getter reads only
		// Root.
		set {
			Root.name = value;
			Positioner.name = value;
			Container.name = value;
		}
	}
	/*
		Everything to color the object
	 */
	public SolvavoRootComponent SolvavoRootComponent;   // Old comp to enable color on meshes
	public Material DefaultMaterial;            // Material of the object incl. all information 

	/*
		UnitySerializer UID system to make all the links working after we merge the game object
	 */
	UIDSystem _UID;                             // UnitySerializer UID system to make all the links working after we merge the game object
	
	/// <summary>
	/// Size is in world units; the center is stored relative to Root's world position (see
	/// CalculateRenderBounds).
	/// </summary>
	private Bounds _RendererBounds;             // Calculated bound of all renderer of the object. It is not the extends of the object itself.

	/*
		The constructur to build the structure from the datasource to a complete gameobject

		Note: Called directly after Load of the file.
	 */
    public ElvoriaGameObject(GameObject obj, PathInfo info = null)
    {
		// With no path info the extension is empty, so the switch below takes the default branch.
		if (info == null)
			info = new PathInfo (string.Empty);

		OrginalPathInfo = info;

        AnimationData[] datas = obj.GetComponentsInChildren<AnimationData>();

        string ext = OrginalPathInfo.Extension;

        // Extensions are matched as exact strings, so case matters. The fbx and fgo branches reuse
        // objects already inside the model, while the other branches create new wrapper objects.
        switch (ext)
        {
            case "fbx":

                FileType = FileType.FBX;
                // If the gameobject is .fbx we have to rotate the gameobject 
                // (We do not have the file format with correct metadata for it)

				// Create container
                var parent = new GameObject(obj.name);
                // The new parent becomes Root, so the 180 degree turn below stays inside the
                // hierarchy and does not affect Root's own rotation.
                obj.transform.SetParent(parent.transform);
                
                Container = obj;
                Container.transform.Rotate(Vector3.up * 180);
                
                // The result includes obj itself, so a root whose name contains "Loc" is rotated
                // as well.
                Transform[] trans = obj.GetComponentsInChildren<Transform>();
                
                for (int i = 0; i < trans.Length; i++)
                {
                    Transform tran = trans[i];
                    if (IsLocator(tran))
                    {
                        // Applies Euler angles (0, -90, -90) to every locator.
                        tran.Rotate(new Vector3(0, -1, -1) * 90);
                    }
                }
                
                // Requires the model to have at least one child; GetChild(0) throws otherwise.
                Positioner = obj.transform.GetChild(0).gameObject;
                
                Root = parent;
                
                foreach (var data in datas)
                {
                    var animation = data.GetComponent<Animation>();
                    if (animation != null)
                    {
                        // Copies each clip name into AnimationData, which the fgo and default
                        // branches instead read back with ToAnimation.
                        data.AnimationName = animation.clip.name;
                    }
                    
                }
                
                break;
            case "fgo":
                
                FileType = FileType.FGO;
                
                Root = obj;
                // An fgo file must already contain the Root/Container/Positioner chain, each at
                // child index 0.
                Container = Root.transform.GetChild(0).gameObject;
                Positioner = Container.transform.GetChild(0).gameObject;
                
                foreach (var data in datas)
                {
                    data.ToAnimation();
                }
                break;
            case "jpg":
            case "png":
                // Both jpg and png are recorded as FileType.PNG.
                FileType = FileType.PNG;
                
				// Canvas
				var c = new GameObject (obj.name);
				// Container
				var r = new GameObject (obj.name);
                obj.transform.SetParent(r.transform);
                r.transform.SetParent(c.transform);
                Container = r;
                
                Positioner = obj;
                Root = c;
                
                break;
            default:
                FileType = FileType.UNKNOWN;

                var root = new GameObject(obj.name);
                var container = new GameObject(obj.name);
                obj.transform.SetParent(container.transform);
                container.transform.SetParent(root.transform);
                Container = container;
                Positioner = obj;
                Root = root;

                foreach (var data in datas)
                {
                    data.ToAnimation();
                }
                
                break;
        }
        
        // Only renderers under obj are collected. Each one has shadow casting and receiving
        // switched off.
        MeshRendererAry = obj.GetComponentsInChildren<MeshRenderer>();
        foreach (var meshRender in MeshRendererAry)
        {
            meshRender.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            meshRender.receiveShadows = false;
        }

        // Collect all animation
        AnimationList = obj.GetComponentsInChildren<Animation>();
        AnimationNameList = new Dictionary<Animation, List<AnimationState>>();

        foreach (var anim in AnimationList)
        {
            AnimationNameList.Add(anim, new List<AnimationState>());
            // Enumerating an Animation yields its AnimationState entries; each list keeps the
            // states in the order they are enumerated.
            foreach (AnimationState data in anim)
            {
                if (data)
                {
                    this.AnimationNameList[anim].Add(data);
                }
            }
        }

        // Leaves every state frozen at time zero, so a freshly loaded object shows its first frame
        // until PlayAnimation is called.
        ResetAnimation();

        // Collect all locators

        Transform[] transforms = obj.GetComponentsInChildren<Transform>();
        LocatorList = new List<GameObject>();
        foreach (var tran in transforms)
        {
            if (IsLocator(tran))
            {
                LocatorList.Add(tran.gameObject);
            }
        }

        // Sorting by name gives a locator order that does not depend on hierarchy order, for
        // example "Loc_01" before "Loc_02".
        LocatorList = LocatorList.OrderBy(x => x.name).ToList();
        LocatorPointList = new List<GameObject>();

		// Must run after Root is set, because it reads Tag and adds components to Root.
		InitSolvavoRootComponent ();

		_UID = Root.GetComponent<UIDSystem>();
		if (_UID == null)
			_UID = Root.AddComponent<UIDSystem>();
		
		_UID.UpdateUIDs(true);
        // Root is moved to the origin before the bounds are computed, so the stored bounds center
        // is measured from the origin.
        Root.transform.localPosition = Vector3.zero;

		CalculateRenderBounds();
    }

	private void InitSolvavoRootComponent()
	{
		// Builds one new DefaultMaterial for the object, then assigns it to every MeshRenderer
		// under Root, including inactive ones. Before doing so, it collects each renderer's
		// textures into SolvavoRootComponent.Textures.
		SolvavoRootComponent = Root.GetComponent<SolvavoRootComponent>();
		
		Shader shader = DefaultShader;
		// Tag is read once per comparison; rug is checked after wallstickers.
		if (Tag == ElvoriaGameObjectTag.wallstickers) {
			shader = WallStickerShader;
		}
		if (Tag == ElvoriaGameObjectTag.rug) {
			shader = RugShader;
		}
		
		Debug.Log ("Shader set");
		
		DefaultMaterial = new Material(shader);
		DefaultMaterial.name = Root.name;
		
		
		if (SolvavoRootComponent == null) {
			SolvavoRootComponent = Root.AddComponent<SolvavoRootComponent>();
		}
		
		SolvavoRootComponent.CleanUpOnDestroy = false;
		
		
		MeshRenderer[] rendederAry = SolvavoRootComponent.GetComponentsInChildren<MeshRenderer>(true);
		
		foreach (var meshRender in rendederAry) {
			foreach (var mat in meshRender.sharedMaterials) {
				
				var tex2D = (Texture2D)mat.mainTexture;
				
				if (tex2D != null) {
					// Remove ".png" because otherwise there is a update problem
					tex2D.name = tex2D.name.Split('.')[0];
					mat.name = tex2D.name;
					
					// Only the first texture found is shown by DefaultMaterial.
					if (DefaultMaterial.mainTexture == null) {
						DefaultMaterial.mainTexture = tex2D;
					}
					
					// Deduplicates by trimmed name, so two textures called "wood.png" and
					// "wood.jpg" are stored once.
					if (SolvavoRootComponent.Textures.Where(x => x.name == tex2D.name).Count() == 0) {
						SolvavoRootComponent.Textures.Add(tex2D);
					}
					
					// Changes the shader on the renderer's original shared material; the renderer
					// itself is switched to DefaultMaterial just below.
					if (IsTransparentTexture(tex2D.name)) {
						mat.shader = TransparentShader;
					}
				}
			}
			
			// From here on, all renderers point at the same DefaultMaterial.
			meshRender.material = DefaultMaterial;
			
			MaterialComponent matComponent = meshRender.gameObject.GetComponent<MaterialComponent>();
			if (matComponent == null) {
				matComponent = meshRender.gameObject.AddComponent<MaterialComponent>();
			}
			matComponent.MaterialName = Root.name;
			matComponent.SolvavoComponent = SolvavoRootComponent;
			matComponent.Material = DefaultMaterial;
		}
	}

	/*
		Check if the transform name is a typical locator name.
	 */
    public bool IsLocator(Transform tran)
    {
        // The check is a case-sensitive substring match, so "Loc_01" and "HeadLoc" count as
        // locators while "loc_01" does not.
        if (tran.name.Contains("Loc"))
        {
            return true;
        }
        return false;
    }
	
    /// <summary>
    /// True only after the constructor has found at least one Animation component.
    /// </summary>
    public bool HasAnimation
    {
        get
        {
            if (AnimationList != null && AnimationList.Length > 0)
            {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Each state is restarted from time zero at normal speed. Animation.Play with a name uses its
    /// default play mode, which stops other states on the same layer, so with several states the
    /// last one played keeps running on that layer.
    /// </summary>
    public void PlayAnimation()
    {
        if (!HasAnimation)
        {
            return;
        }

        foreach (var anim in AnimationList)
        {
            foreach (var animState in AnimationNameList[anim])
            {
                animState.normalizedTime = 0f;
                animState.speed = 1f;
                var succed = anim.Play(animState.name);

            }
        }
    }

    /// <summary>
    /// Speed 0 together with Rewind holds each state on its first frame rather than stopping it.
    /// </summary>
    public void ResetAnimation()
    {
        if (!HasAnimation)
        {
            return;
        }

        foreach (var anims in AnimationList)
        {
            foreach (var anim in AnimationNameList[anims])
            {
                anim.normalizedTime = 0f;
                anim.speed = 0f;
                anims.Rewind(anim.name);
            }
        }
    }

	/// <summary>
	/// Reading Renderer.material gives each renderer its own material instance, so after this call
	/// the renderers no longer share DefaultMaterial.
	/// </summary>
	public void SetTexture(Texture2D tex)
	{
		foreach (var data in MeshRendererAry)
		{
			data.material.mainTexture = tex;
		}
	}

    /// <summary>
    /// Destroyed entries remain in LocatorPointList and then compare equal to null; the list starts
    /// empty in the constructor.
    /// </summary>
    public void DestroyLocatorPoints()
    {
        foreach (var data in LocatorPointList)
        {
            GameObject.DestroyImmediate(data);
        }
    }

	private State GetState()
	{
		return _State;
	}

	public void OnSaveFinish(bool succeed)
	{
	}

	/// <summary>
	/// Only stores the value; the State property returns it unchanged.
	/// </summary>
	public void OnStateChanged(State state)
	{
		_State = state;
	}

	public void UpdateUID()
	{
		// Passes true to UpdateUIDs, the same argument used in the constructor and in
		// GetTouchCollider.
		_UID.UpdateUIDs(true);
	}

	/*
		Called when the object should be destroyed - ressort on the usage of resources/memory
	 */
	public void UnLoad()
	{
        // Mesh references held by the cached MeshFilters are cleared before Root is destroyed.
        // After this call Root is null, so almost every other member will throw.
        if (SolvavoRootComponent != null && SolvavoRootComponent.MeshFilters != null)
		{
            foreach (var meshFilter in SolvavoRootComponent.MeshFilters)
			{
                meshFilter.sharedMesh = null;
            }
        }

		GameObject.DestroyImmediate(Root);
		Root = null;
	}

	/*
		Called when the material changed e.g. new color
	 */
	public void RecreateTextureMaterial()
	{
	 
		// Rebuilds the list from scratch: DefaultMaterial goes at index 0, followed by one
		// material per stored texture in the order of Textures.
		SolvavoRootComponent.Materials = new List<Material> ();
		SolvavoRootComponent.Materials.Add (DefaultMaterial);

		foreach (var mat in SolvavoRootComponent.Textures) {
			mat.name = mat.name.Split ('.') [0];

			// Transparency is decided while Materials holds only DefaultMaterial, so a texture
			// normally counts as transparent through its name suffix. A wallstickers or rug tag
			// then overrides the choice.
			Shader shd = !IsTransparentTexture (mat.name) ? DefaultShader : TransparentShader;
			if (Tag == ElvoriaGameObjectTag.wallstickers) {
				shd = WallStickerShader;
			} else if (Tag == ElvoriaGameObjectTag.rug) {
				shd = RugShader;
			}

			var mymat = new Material (shd);
			mymat.name = mat.name;
			mymat.mainTexture = mat as Texture2D;

			SolvavoRootComponent.Materials.Add (mymat);
		}

		// These arrays are refreshed from the current hierarchy, inactive objects included, and
		// ApplySkinBind is called only after all of them are set.
		SolvavoRootComponent.SkinBindComponents = SolvavoRootComponent.GetComponentsInChildren<SkinBindComponent> (true);
		SolvavoRootComponent.MorphComponents = SolvavoRootComponent.GetComponentsInChildren<MorphComponent> (true);
		SolvavoRootComponent.MaterialComponents = SolvavoRootComponent.GetComponentsInChildren<MaterialComponent> (true);
		SolvavoRootComponent.MeshFilters = SolvavoRootComponent.GetComponentsInChildren<MeshFilter> (true);

		SolvavoRootComponent.MeshRenderers = SolvavoRootComponent.GetComponentsInChildren<MeshRenderer> (true);

		SolvavoRootComponent.SkinnedMeshRenderers = SolvavoRootComponent.GetComponentsInChildren<SkinnedMeshRenderer> (true);
		SolvavoRootComponent.ApplySkinBind ();
	}

	public bool IsTransparentTexture(string texName)
	{
		if (SolvavoRootComponent != null)
		{
			// First checks whether a stored material of that exact name already uses the
			// transparent shader's name.
			var mat = SolvavoRootComponent.Materials.Where(x => x.name == texName).FirstOrDefault();

			if (mat != null && mat.shader.name == TransparentShader.name)
			{
				return true;
			}
		}

		var name = texName.ToLower();

		// Falls back to the name: for example "Window_Glass" lowercases to "window_glass" and
		// matches.
		if (name.Contains("_alpha") || name.Contains("_glass") || name.Contains("_opacity"))
		{
			return true;
		}

		return false;
	}

	/*
		Remove unnecessary components. On of the last methods called. They where used to merge in older versions. 
	 */
	public void RemoveUnnecessaryComponents()
	{
		// The constructor and GetTouchCollider depend on _UID, which points at a component
		// destroyed here, so this should run only after they are done.
		var uids = Root.GetComponentsInChildren<UIDSystem>();
		foreach (var uid in uids)
		{
			GameObject.DestroyImmediate(uid);
		}

        var unifbxTextures = Root.GetComponentsInChildren<UniFBXTexture2D>();
        foreach (var unifbxTexture in unifbxTextures)
        {
            GameObject.DestroyImmediate(unifbxTexture);
        }

        var animData = Root.GetComponentsInChildren<AnimationData>();
        foreach (var anim in animData)
        {
            GameObject.DestroyImmediate(anim);
        }

        var extraData = Root.GetComponentsInChildren<ExtraData>();
        foreach (var extra in extraData)
        {
            GameObject.DestroyImmediate(extra);
        }
	}

	// Calculated the renderer bound of the object. Only use object with renderer
	public Bounds GetRendererBounds()
	{
		// Recomputes the bounds on every call, unlike AdjustCollider and the spot methods, which
		// use the cached value.
		CalculateRenderBounds();
		return _RendererBounds;
	}

	private void CalculateRenderBounds()
	{
		// With no active renderers under Root, the result is a zero-size box at the origin,
		// shifted by Root's position below.
		Bounds bounds = new Bounds();

		Renderer[] rendererAry = Root.GetComponentsInChildren<Renderer>();
		if (rendererAry.Length > 0)
		{
			bounds = rendererAry[0].bounds;
		}

		// Starts at index 1 because the first renderer already seeded the box; Encapsulate grows
		// it to cover each following one.
		for (int i = 1; i < rendererAry.Length; i++)
		{
			bounds.Encapsulate(rendererAry[i].bounds);
		}
        // Only the center is made relative to Root. The size stays in world units, and Root's
        // rotation and scale are not applied.
        bounds.center -= Root.transform.position;
		_RendererBounds = bounds;
	}

	public BoxCollider GetTouchCollider(bool createIfNull = false)
	{
		Transform camRoot = Root.transform;

		// Uses the first collider returned by GetTouchColliders; any others are ignored.
		var collidersList = camRoot.GetTouchColliders();
		GameObject child = collidersList.Select(x => x.gameObject).FirstOrDefault();

		if (child != null)
		{
			return child.GetComponent<BoxCollider>();
		}
		if (!createIfNull)
		{
			return null;
		}

		// Refreshes the cached bounds before the new collider is fitted to them.
		CalculateRenderBounds();

		// Creates a "Touch" child at identity local transform on the Default layer, fitted to the
		// grid. UIDs are then refreshed so the new child is included.
		child = new GameObject("Touch", typeof(BoxCollider));

		Transform childT = child.transform;
		childT.parent = camRoot;
		childT.localPosition = Vector3.zero;
		childT.localRotation = Quaternion.identity;
		childT.localScale = Vector3.one;

		child.layer = LayerMask.NameToLayer("Default");
		BoxCollider childCol = child.GetComponent<BoxCollider>();

		AdjustCollider(childCol, ColliderAdjustType.FIT_TO_GRID);
		TouchCollider = childCol;

		_UID.UpdateUIDs(true);
		return childCol;
	}

	public BoxCollider GetPathFindingCollider(bool createIfNull = false)
	{
		Transform camRoot = Root.transform;

		var collidersList = camRoot.GetPathFindingColliders();
		GameObject child = collidersList.Select(x => x.gameObject).FirstOrDefault();

		if (child != null)
		{
			return child.GetComponent<BoxCollider>();
		}
		if (!createIfNull)
		{
			return null;
		}

		// Works like GetTouchCollider, but the created child is named "Collider", sits on the
		// "Obstacle" layer and is fitted to the model. It is neither stored in a field nor
		// followed by a UID refresh.
		CalculateRenderBounds();
		
		child = new GameObject("Collider", typeof(BoxCollider));
		
		Transform childT = child.transform;
		childT.parent = camRoot;
		childT.localPosition = Vector3.zero;
		childT.localRotation = Quaternion.identity;
		childT.localScale = Vector3.one;
		
		child.layer = LayerMask.NameToLayer("Obstacle");
		BoxCollider childCol = child.GetComponent<BoxCollider>();
		
		AdjustCollider(childCol, ColliderAdjustType.FIT_TO_MODEL);

		return childCol;
	}

	public void AdjustCollider(BoxCollider collider, ColliderAdjustType type)
	{
		if (type == ColliderAdjustType.FIT_TO_GRID)
		{
			collider.isTrigger = false;
			// Rounds the size to whole grid cells. When the fractional part is above 0.2 the size
			// is rounded, otherwise it is floored: 2.1 gives 2, 2.3 gives 2, 2.6 gives 3. A size
			// of 0.4 gives 0 and becomes 1 through the Max below.
			var sizeX = (_RendererBounds.size.x - (int)_RendererBounds.size.x) * 100f > 20f ? (float)Math.Round(_RendererBounds.size.x, MidpointRounding.AwayFromZero) : (float)Math.Floor(_RendererBounds.size.x);
			var sizeZ = (_RendererBounds.size.z - (int)_RendererBounds.size.z) * 100f > 20f ? (float)Math.Round(_RendererBounds.size.z, MidpointRounding.AwayFromZero) : (float)Math.Floor(_RendererBounds.size.z);

			// Each side is at least one cell and the height is fixed at 1. With the center at y =
			// 0.5, the bottom of the box sits at Root's local y = 0.
			collider.size = new Vector3(Mathf.Max(1, sizeX), 1, Mathf.Max(1, sizeZ));
            collider.center = new Vector3(0, collider.size.y * 0.5f, 0);
		}
		else if (type == ColliderAdjustType.FIT_TO_MODEL)
		{
			// A trigger box that reaches from y = 0 up to the top of the renderers. Its x and z
			// size and center come from the cached bounds.
			collider.isTrigger = true;
			collider.size = new Vector3(_RendererBounds.size.x, _RendererBounds.max.y, _RendererBounds.size.z);
			var center = _RendererBounds.center;
			center.y = collider.size.y * 0.5f;
			collider.center = center;
		}
		else if (type == ColliderAdjustType.FIT_TO_MODEL_TIGHT)
		{
			// Changes the collider's transform rather than its size, so every component on that
			// object is scaled as well.
			collider.transform.localScale = new Vector3(_RendererBounds.size.x, _RendererBounds.size.y, _RendererBounds.size.z);
			collider.transform.localPosition = _RendererBounds.center;
		}
	}

	/// <summary>
	/// Applies the same three fits as AdjustCollider, but through the given object's localScale and
	/// localPosition. The scale equals the fitted size only for an object whose shape is one unit
	/// across.
	/// </summary>
	public void AdjustSize(GameObject collider, ColliderAdjustType type)
	{

		if (type == ColliderAdjustType.FIT_TO_GRID)
		{
			var sizeX = (_RendererBounds.size.x - (int)_RendererBounds.size.x) * 100f > 20f ? (float)Math.Round(_RendererBounds.size.x, MidpointRounding.AwayFromZero) : (float)Math.Floor(_RendererBounds.size.x);
			var sizeZ = (_RendererBounds.size.z - (int)_RendererBounds.size.z) * 100f > 20f ? (float)Math.Round(_RendererBounds.size.z, MidpointRounding.AwayFromZero) : (float)Math.Floor(_RendererBounds.size.z);
			
			collider.transform.localScale = new Vector3(Mathf.Max(1, sizeX), 1, Mathf.Max(1, sizeZ));
            collider.transform.localPosition = new Vector3(0, collider.transform.localScale.y * 0.5f, 0);
		}
		else if (type == ColliderAdjustType.FIT_TO_MODEL)
		{
			collider.transform.localScale = new Vector3(_RendererBounds.size.x, _RendererBounds.max.y, _RendererBounds.size.z);
			var center = _RendererBounds.center;
			center.y = collider.transform.localScale.y * 0.5f;
			collider.transform.localPosition = center;
		}
		else if (type == ColliderAdjustType.FIT_TO_MODEL_TIGHT)
		{
			collider.transform.localScale = new Vector3(_RendererBounds.size.x, _RendererBounds.size.y, _RendererBounds.size.z);
			collider.transform.localPosition = _RendererBounds.center;
		}
	}

	public void SetTouchCollider(ColliderAdjustType type)
	{
		// Does nothing when no touch collider exists, since nothing is created here.
		var collider = GetTouchCollider(false);
		if (collider != null)
			AdjustCollider(collider, type);
	}

	/// <summary>
	/// Adjusts only an existing path-finding collider; nothing is created here.
	/// </summary>
	public void SetTPathFindingCollider(ColliderAdjustType type)
	{
		var collider = GetPathFindingCollider(false);
		if (collider != null)
			AdjustCollider(collider, type);
	}

	/// <summary>
	/// Holds the "Spot_" transforms under Root. FillGeneratedSpots replaces it with the ones found
	/// in the hierarchy, and CreateSpots replaces it with newly built ones. The grid stored in
	/// generatedSpots is indexed [z, x].
	/// </summary>
	List<Transform> spotList = new List<Transform>();
	
	public List<Transform> GetSpots()
	{
		// The list is re-read only when the grid size derived from the bounds has changed;
		// otherwise the list from the last fill or rebuild is returned.
		CheckAndFillGeneratedSpots();
		return spotList;
	}

	public void UpdateSpot(int indexX, int indexZ, bool enable)
	{
		// The first argument indexes the z (row) dimension and the second the x dimension. Valid
		// values include the border cells, 0 to size + 1. The grid must already exist, so GetSpots
		// or CheckAndFillGeneratedSpots has to have run first.
		generatedSpots[indexX, indexZ] = enable;
		// All spot objects are destroyed and rebuilt from the whole grid, so their names are
		// renumbered on every update.
		CreateSpots();
	}

	// Every roomcell is direct next to a other
	public bool[,] CheckAndFillGeneratedSpots()
	{
		// Uses the same cell rounding as AdjustCollider's grid fit, applied to the cached bounds.
		var sizeX = (_RendererBounds.size.x - (int)_RendererBounds.size.x) * 100f > 20f ? (float)Math.Round(_RendererBounds.size.x, MidpointRounding.AwayFromZero) : (float)Math.Floor(_RendererBounds.size.x);
		var sizeZ = (_RendererBounds.size.z - (int)_RendererBounds.size.z) * 100f > 20f ? (float)Math.Round(_RendererBounds.size.z, MidpointRounding.AwayFromZero) : (float)Math.Floor(_RendererBounds.size.z);
		var size = new Vector3(Mathf.Max(1, sizeX), 1, Mathf.Max(1, sizeZ));

		int gridSizeX = Mathf.Max(1, Mathf.CeilToInt(size.x));
		int gridSizeZ = Mathf.Max(1, Mathf.CeilToInt(size.z));
		// only regenerate if the size changed
		if (generatedSpots == null || generatedSpots.GetLength(0) != gridSizeZ + 2 || generatedSpots.GetLength(1) != gridSizeX + 2)
		{
			return FillGeneratedSpots(gridSizeZ + 2, gridSizeX + 2); // add an empty border around (fewer bound checks)
		}
		// An unchanged size returns an empty array rather than the stored grid; callers must not
		// treat that as "no spots".
		return new bool[0, 0];
	}
	
	private bool[,] FillGeneratedSpots(int sizeZ, int sizeX)
	{
		// For example, bounds of 2.6 by 1.1 give 3 by 1 cells and therefore a [3, 5] grid with
		// startZ = 1 and startX = 2.
		generatedSpots = new bool[sizeZ, sizeX];
		float startZ = (sizeZ - 1) * 0.5f;
		float startX = (sizeX - 1) * 0.5f;
		
		spotList = Root.transform.GetComponentsInChildren<Transform>().Where(x => x.name.StartsWith("Spot_")).ToList();
		
		foreach (var spot in spotList)
		{
			var gzF = spot.localPosition.z;
			var gxF = spot.localPosition.x;

			int gz = Mathf.Clamp(Mathf.RoundToInt(gzF + startZ), 0, sizeZ - 1);
			// The x axis is mirrored. In the [3, 5] example, a spot at local x = 0 maps to column
			// 4 - 2 = 2, and one at x = 1 maps to column 1. Out-of-range positions are clamped
			// onto the border.
			int gx = Mathf.Clamp(Mathf.RoundToInt(((sizeX - 1) - (gxF + startX))), 0, sizeX - 1);
			generatedSpots[gz, gx] = true;
		}
		
		return generatedSpots;
	}

	private void CreateSpots()
	{
		foreach (var spot in spotList)
		{
			GameObject.DestroyImmediate(spot.gameObject);
		}
		spotList = new List<Transform>();
		
		int spotNameCounter = 1;
		int sizeZ = generatedSpots.GetLength(0);
		int sizeX = generatedSpots.GetLength(1);
		float startZ = (sizeZ - 1) * 0.5f;
		float startX = (sizeX - 1) * 0.5f;
		for (int gz = 0; gz < sizeZ; gz++)
		{
			// Border cells are the added empty frame; spots placed there face inward, toward the
			// object.
			var borderZ = (gz == 0 || gz == sizeZ - 1);
			for (int gx = 0; gx < sizeX; gx++)
			{
				var borderX = (gx == 0 || gx == sizeX - 1);
				if (!generatedSpots[gz, gx])
				{
					continue;
				}
				
				var posZ = gz - startZ;
				// This inverts the mapping used in FillGeneratedSpots. With sizeX = 5 and startX =
				// 2, column 1 gives posX = 4 - 1 - 2 = 1.
				var posX = (sizeX - 1) - gx - startX;
				
				var spotGo = new GameObject(string.Format("Spot_{0:00}", spotNameCounter));
				spotNameCounter++;
				
				var spot = spotGo.transform;
				spot.parent = Root.transform;
				spot.localPosition = new Vector3(posX, 0, posZ);
				
				// A border spot looks back toward the center along whichever axes it lies on the
				// border of. An inner spot looks along Root's negative forward vector.
				var dir = (borderX || borderZ) ? new Vector3((borderX ? -Mathf.Sign(posX) : 0), 0, (borderZ ? -Mathf.Sign(posZ) : 0)) : -Root.transform.forward;
				spot.localRotation = Quaternion.LookRotation(dir, Vector3.up);
				spot.localScale = Vector3.one;
				
				spotList.Add(spot);
			}
		}
	}

	// The every object can have an array with GameObject from type "Spot_"
	
	private bool[,] generatedSpots;

	/// <summary>
	/// Only the rug and wallstickers tags fill the mesh and move the object; for any other tag an
	/// empty mesh is assigned. The mesh replaces the first MeshFilter's sharedMesh under Root.
	/// </summary>
	public Mesh CreateMesh(float sizeX, float sizeZ)
	{
		Mesh mesh = new Mesh();
		
		switch (Tag)
		{
		case ElvoriaGameObjectTag.rug:
			ResizeMeshForRug(mesh, sizeX, sizeZ);
			// The rug quad is centered on its own origin, so offsetting Root by half its size
			// shifts it by (sizeX/2, sizeZ/2). It is also lifted 0.001 above the floor, and the
			// Positioner is raised a further 0.03.
			Root.transform.localPosition = new Vector3(sizeX/2f , 0.001f, sizeZ/2f);
			Positioner.transform.localPosition += (Vector3.up*0.03f);
			foreach (Material m in SolvavoRootComponent.Materials) {
				m.shader = RugShader;
			}
			break;
		case ElvoriaGameObjectTag.wallstickers:
			ResizeMeshForWallSticker(mesh, sizeX, sizeZ);
			// Shifts the sticker by half its width along x only; its height starts at y = 0.
			Root.transform.localPosition = new Vector3(sizeX/2f , 0, 0);
			foreach (Material m in SolvavoRootComponent.Materials) {
				m.shader = WallStickerShader;
			}
			break;
		}
		
		var mf = Root.GetComponentInChildren<MeshFilter>();
		if (mf != null)
		{
			mf.sharedMesh = mesh;
		}
		
		// Every generated mesh is added to tempMeshes, including ones built for other tags.
		tempMeshes.Add(mesh);
		return mesh;
	}

	/// <summary>
	/// Collects each mesh made by CreateMesh; entries are only ever added to it.
	/// </summary>
	List<Mesh> tempMeshes = new List<Mesh> ();
	
	private void ResizeMeshForRug(Mesh mesh, float sizeX, float sizeZ)
	{
		// The quad is centered on the origin: sizeX = 2 and sizeZ = 3 give corners at x = ±1 and z
		// = ±1.5.
		var rugRatioX = sizeX * 0.5f;
		var rugRatioZ = sizeZ * 0.5f;
		
		mesh.vertices = new Vector3[4] {
			new Vector3(-rugRatioX, 0, -rugRatioZ), 
			new Vector3(rugRatioX, 0, -rugRatioZ), 
			new Vector3(-rugRatioX, 0, rugRatioZ), 
			new Vector3(rugRatioX, 0, rugRatioZ)
		};
		mesh.triangles = new int[6] { 
			0, 2, 1,
			2, 3, 1
		};
		mesh.uv = new Vector2[4] {
			new Vector2(0, 0), // -x -z
			new Vector2(1, 0), // +x -z
			new Vector2(0, 1), // -x +z
			new Vector2(1, 1)  // +x +z
		};
		mesh.normals = new Vector3[4] { Vector3.up, Vector3.up, Vector3.up, Vector3.up };
	}
	
	private void ResizeMeshForWallSticker(Mesh mesh, float width, float height)
	{
		// Both faces lie on the same plane at this fixed z offset. The width is centered on x = 0
		// and the height rises from y = 0.
		var ref13 = -0.485f;
		var widthH = width * 0.5f;
		mesh.vertices = new Vector3[8] {
			new Vector3(-widthH, 0, ref13), new Vector3 (widthH, 0, ref13),
			new Vector3(-widthH, height, ref13), new Vector3 (widthH, height, ref13),
			new Vector3(-widthH, 0, ref13), new Vector3 (widthH, 0, ref13),
			new Vector3(-widthH, height, ref13), new Vector3 (widthH, height, ref13)
		};
		// The second pair of triangles reuses the same corner positions with the opposite winding
		// and back-facing normals, so the sticker is visible from both sides of the plane.
		mesh.triangles = new int[12] { 
			0, 2, 1,
			2, 3, 1, 
			4, 5, 6,
			6, 5, 7
		};
		// The u coordinate runs from 1 at -x to 0 at +x on both faces.
		mesh.uv = new Vector2[8] {
			new Vector2(1, 0), new Vector2(0, 0), new Vector2(1, 1), new Vector2(0, 1), // front of wall
			new Vector2(1, 0), new Vector2(0, 0), new Vector2(1, 1), new Vector2(0, 1) // back of wall
		};
		mesh.normals = new Vector3[8] {
			Vector3.forward, Vector3.forward, Vector3.forward, Vector3.forward,
			Vector3.back, Vector3.back, Vector3.back, Vector3.back
		};
	}
}
