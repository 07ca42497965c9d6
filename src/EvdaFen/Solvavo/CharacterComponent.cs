using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

namespace EvdaFen.Solvavo
{
#if !UNITY_XBOX360

    [ExecuteInEditMode]
    public class CharacterComponent : MonoBehaviour
    {
        [SerializeField]
        [HideInInspector]
        private SolvavoRootComponent _Head;

        [SerializeField]
        [HideInInspector]
        private SolvavoRootComponent _Body;

        public List<SolvavoRootComponent> Assets = new List<SolvavoRootComponent>();
        public List<MaterialCustomizer> MaterialCustomizers = new List<MaterialCustomizer>();
        public new Animation Animation;
        public Animator Animator;

        public bool IsUpdateHeel = true;
        public HeelMode HeelMode;

        public float _HeelHeight_;
        public float _ShoeHeight_;
        private Transform LeftToe;
        private Transform RightToe;
        public Vector3 LTPostion;
        public Vector3 RTPosition;
        public Vector3 BodyPosition;
        public bool HeelAngleUpdated;
        public Dictionary<string, Vector3> LocalTransformPosition = new Dictionary<string, Vector3>();
        public Dictionary<string, Quaternion> LocalTransformRotation = new Dictionary<string, Quaternion>();
        private bool UpdateHeelAngleNow;
        private bool UpdateHeelHeightNow;
        private float _HeelHeightDiff;
        private bool UpdateShoeHeightNow;
        private float _ShoeHeight;
        private float _ShoeHeightDiff;
        public bool StoredLocalTransform;
        public float maxAngle = 3.5f;

        private Transform LeftEye;
        private Transform RightEye;
        private Vector3 LeftEye_Fwd = Vector3.zero;
        private Vector3 RightEye_Fwd = Vector3.zero;
        private Vector3 LeftEye_LocalPos;
        private Vector3 LeftEyeMesh_LocalPos;
        private Vector3 RightEye_LocalPos;
        private Vector3 RightEyeMesh_LocalPos;
        private GameObject LeftEyeMesh;
        private GameObject RightEyeMesh;
        public bool UpdateEyesAnimation = true;
        public Transform EyesLookAt;
        public Action<string> LoggerInterface;
        private bool firstTimeLateUpdate = true;

        #region Properties

        public SolvavoRootComponent Head
        {
            get { return _Head; }
            set { SetHead(value); }
        }

        public SolvavoRootComponent Body
        {
            get { return _Body; }
            set { SetBody(value); }
        }

        public float HeelHeight
        {
            get { return _HeelHeight_; }
            set 
            {
                _HeelHeight_ = value;
                IsUpdateHeel = true;
                _HeelHeightDiff = HeelHeight;
            }
        }

        public float ShoeHeight
        {
            get { return _ShoeHeight_; }
            set 
            {
                _ShoeHeight_ = value;
                IsUpdateHeel = true;
            }
        }

        #endregion

        private void OnDestroy()
        {
		}

        public void ClearTattooTemporaries()
        {
            for (int i = 0; i < this.Head.Materials.Count; i++)
            {
                Material mat = this.Head.Materials[i];
                if (mat != null)
                {
                    Texture2D tex = (Texture2D)mat.GetTexture("_MainTex");
                    if (tex != null)
                    {
                        if (tex.name.Contains("TattooRendered"))
                        {
                            GameObject.Destroy(tex);
                        }
                    }
                }
            }

            for (int i = 0; i < this.Body.Materials.Count; i++)
            {
                Material mat = this.Body.Materials[i];
                if (mat != null)
                {
                    Texture2D tex = (Texture2D)mat.GetTexture("_MainTex");
                    if (tex != null)
                    {
                        if (tex.name.Contains("TattooRendered"))
                        {
                            Debug.Log("Destroying head tattoo");
                            GameObject.Destroy(tex);
                        }
                    }
                }
            }

            for (int i = 0; i < this.Head.MaterialComponents.Length; i++)
            {
                Material mat = this.Head.MaterialComponents[i].Material;
                if (mat != null)
                {
                    Texture2D tex = (Texture2D)mat.GetTexture("_MainTex");
                    if (tex != null)
                    {
                        if (tex.name.Contains("TattooRendered"))
                        {
                            GameObject.DestroyImmediate(tex);
                        }
                    }
                    if (this.Head.MaterialComponents[i].ClonedTexture != null)
                    {
                        Texture2D cloned_tex = this.Head.MaterialComponents[i].ClonedTexture;
                        GameObject.DestroyImmediate(cloned_tex);
                        this.Head.MaterialComponents[i].ClonedTexture = null;
                    }
                }
            }

            for (int i = 0; i < this.Body.MaterialComponents.Length; i++)
            {
                Material mat = this.Body.MaterialComponents[i].Material;
                if (mat != null)
                {
                    Texture2D tex = (Texture2D)mat.GetTexture("_MainTex");
                    if (tex != null)
                    {
                        if (tex.name.Contains("TattooRendered"))
                        {
                            GameObject.Destroy(tex);
                        }
                    }
                }
            }
        }

        public void StoreLocalTransform()
        {
            if (!StoredLocalTransform)
            {
                foreach (KeyValuePair<string, Transform> kvp in Head.Bones)
                {
                    LocalTransformPosition.Add(kvp.Key, kvp.Value.localPosition);
                    LocalTransformRotation.Add(kvp.Key, kvp.Value.localRotation);
                }
                StoredLocalTransform = true;
            }
        }

        public void ResetLocalTransform()
        {
            if (StoredLocalTransform)
            {
                foreach (KeyValuePair<string, Transform> kvp in Head.Bones)
                {
                    Vector3 pos = LocalTransformPosition[kvp.Key];
                    if (kvp.Value.localPosition != pos)
                        kvp.Value.localPosition = pos;

                    Quaternion rot = LocalTransformRotation[kvp.Key];
                    if (kvp.Value.localRotation != rot)
                        kvp.Value.localRotation = rot;
                }
            }
        }

        public void LogAction(string message)
        {
            if (LoggerInterface != null)
                LoggerInterface(message);
        }

        private void OnEnable()
        {
            if (_Body)
            {
                BodyPosition = _Body.transform.localPosition;
                FindToes();
            }
        }

        private void FindToes()
        {
            _Body.Bones.TryGetValue("Bip01 L Toe0", out LeftToe);
            if (LeftToe != null)
            {
                LTPostion = LeftToe.localPosition;
                LeftToe.name = "LToe";
            }
            _Body.Bones.TryGetValue("Bip01 R Toe0", out RightToe);
            if (RightToe != null)
            {
                RTPosition = RightToe.localPosition;
                RightToe.name = "RToe";
            }
		}

        private void LateUpdate()
        {
           if (firstTimeLateUpdate)
           {
                firstTimeLateUpdate = false;
           }
        }

        public void SetShoesParameters(float heelheight, float shoeheight)
        {
            UndoHeelHeight();
            UndoShoeHeight();

            if (LeftToe != null)
                LeftToe.localPosition = LTPostion;
            if (RightToe != null)
                RightToe.localPosition = RTPosition;
            if (_Body)
                _Body.transform.localPosition = BodyPosition;

            HeelHeight = heelheight;
            _HeelHeightDiff = heelheight;
            ShoeHeight = shoeheight;
            _ShoeHeightDiff = shoeheight;
        }

        public void ValidateHeel()
        {
            UpdateHeelAngleNow = true;
            UpdateShoeHeightNow = true;
            UpdateHeelHeightNow = true;
            UpdateHeel();
        }

        private bool IsPlayingAnimation()
        {
            if (Animation)
                return Animation.enabled && Animation.isPlaying;
            return (Animator) && Animator.enabled;
        }

        public void UpdateHeel()
        {
            if (UpdateHeelAngleNow)
            {
                UpdateHeelAngleNow = false;
                UpdateHeelAngle();
            }

            if (UpdateHeelHeightNow)
            {
                UpdateHeelHeightNow = false;
                UpdateHeelHeight();
            }

            if (UpdateShoeHeightNow)
            {
                UpdateShoeHeightNow = false;
                UpdateShoeHeight();
            }
        }

        private void SetHead(SolvavoRootComponent head)
        {
            _Head = head;

            if (head)
            {
                head.name = "Head";
                if (string.IsNullOrEmpty(head.ParentNode))
                {
                    LogAction("Head has no parent node");
                }
                head.AttachTo(Body, true);

                bool hasL, hasR;
                hasL = head.Bones.TryGetValue("Dummy_Leye", out LeftEye);
                if (hasL && LeftEye)
                    LeftEye_Fwd = new Vector3(0, 0, -1);
                hasR = head.Bones.TryGetValue("Dummy_Reye", out RightEye);
                if (hasR && RightEye)
                    RightEye_Fwd = new Vector3(0, 0, -1);

                for (int i = 0; i < head.VisualObjects.Count; i++)
                {
                    if (head.VisualObjects[i].name == "girl_head.0")
                        LeftEyeMesh = head.VisualObjects[i].gameObject;
                    else if (head.VisualObjects[i].name == "girl_head.1")
                        RightEyeMesh = head.VisualObjects[i].gameObject;
                }
            }
        }

        void SetBody(SolvavoRootComponent body)
        {
            _Body = body;

            if (body)
            {
                body.name = "Body";
                Transform bodyTransform = body.transform;
                bodyTransform.parent = this.transform;
                bodyTransform.localPosition = Vector3.zero;
                bodyTransform.localRotation = Quaternion.identity;
                bodyTransform.localScale = Vector3.one;
                BodyPosition = bodyTransform.localPosition;
                FindToes();
            }
        }

        public void Apply(SolvavoRootComponent asset)
        {
            Assets.Add(asset);
            if (Head && Head.Bones.ContainsKey(asset.ParentNode))
            {
                asset.AttachTo(Head, false);
            }
            else
            {
                asset.AttachTo(Body, false);
            }
            if (Head)
                asset.AddSkinBindBoneSource(Head);
            asset.AddSkinBindBoneSource(Body);
            asset.ApplySkinBind();
        }

        public void Unapply(SolvavoRootComponent asset)
        {
            asset.RemoveSkinBindBoneSource(Body);
            if (Head)
                asset.RemoveSkinBindBoneSource(Head);
            asset.ResetSkinBind();
            asset.Detach();

            Assets.Remove(asset);
        }

        public void ApplyFaceShape(System.Collections.Hashtable properties)
        {
            if (Head == null)
            {
				EvdaFenDebugTrace.TaggedError(GetType().Name, "Set Head before apply face shape");
                return;
            }

            Head.ResetMorphChannelParameters();

            Dictionary<string, float> props = new Dictionary<string, float>();

            if (properties != null)
            {
                foreach (System.Collections.DictionaryEntry de in properties)
                {
                    props.Add((string)de.Key, Convert.ToSingle(de.Value));
                }
            }

            Head.ApplyMorph(props);
        }

        public void RefreshAllMaterials()
        {
            if (Body)
            {
                Body.RenderMaterials(CosmeticPart.None);
            }
            if (Head)
            {
                Head.RenderMaterials(CosmeticPart.None);
            }
        }

        public void RefreshAllMaterials(bool compressed, ShaderBinaryBlend.Quality RTQuality, ShaderBinaryBlend.Colorbits RTColorType, TextureFormat tempformat = TextureFormat.RGBA32)
        {
            RefreshMaterial(CosmeticPart.All, compressed, RTQuality, RTColorType, tempformat);
        }

        IEnumerator RenderMaterialBody(CosmeticPart part)
        {
            yield return new WaitForEndOfFrame();
            this.Body.RenderMaterials(part);
        }

        public void RefreshMaterial(CosmeticPart part, bool compressed, ShaderBinaryBlend.Quality RTQuality, ShaderBinaryBlend.Colorbits RTColorType, TextureFormat tempformat = TextureFormat.RGBA32)
        {
            if (part == CosmeticPart.FullBody || part == CosmeticPart.body || part == CosmeticPart.All || part == CosmeticPart.LowerLimbs || part == CosmeticPart.UpperLimbs)
            {
                if (this.Body)
                {
                    Body.SetRenderQuality(compressed, RTQuality, RTColorType, tempformat);
                    this.Body.RenderMaterials(part);
                }
            }

            if (part == CosmeticPart.Head || part == CosmeticPart.All)
            {
                if (Head)
                {
                    Head.SetRenderQuality(compressed, RTQuality, RTColorType, tempformat);
                    Head.RenderMaterials(CosmeticPart.None);
                }
            }
        }

        public void ApplyMaterialCustomizer(MaterialCustomizer materialCustomizer)
        {
            MaterialCustomizers.Add(materialCustomizer);

            if (Body)
            {
                Body.ApplyMaterialCustomizers(materialCustomizer, false);
            }
            if (Head)
            {
                Head.ApplyMaterialCustomizers(materialCustomizer, false);
            }
        }

        public void UnapplyMaterialCustomizer(MaterialCustomizer materialCustomizer)
        {
            if (Head)
            {
                Head.ApplyMaterialCustomizers(materialCustomizer, true);
            }
            if (Body)
            {
                Body.ApplyMaterialCustomizers(materialCustomizer, true);
            }

            MaterialCustomizers.Remove(materialCustomizer);
        }

        private void UpdateHeelAngle()
        {
            if (LeftToe != null && RightToe != null)
             {
                 bool animated = IsPlayingAnimation();
                 if (animated)
                 {
                     LeftToe.localPosition += new Vector3(HeelHeight, 0f, -HeelHeight);
                     RightToe.localPosition += new Vector3(HeelHeight, 0f, -HeelHeight);
                 }
                 else
                 {
                     LeftToe.localPosition += new Vector3(_HeelHeightDiff, 0f, -_HeelHeightDiff);
                     RightToe.localPosition += new Vector3(_HeelHeightDiff, 0f, -_HeelHeightDiff);
                 }
             }
        }

        private void UndoHeelHeight()
        {
            switch (this.HeelMode)
            {
                case HeelMode.Ground: if (_Body) _Body.transform.localPosition -= new Vector3(0, _HeelHeightDiff, 0); break;
            }
            
            _HeelHeightDiff = 0;
        }

        private void UpdateHeelHeight()
        {
            if (LeftToe != null && RightToe != null)
            {
                switch (this.HeelMode)
                {
                    case HeelMode.Ground: _Body.transform.localPosition += new Vector3(0, _HeelHeightDiff, 0); break;
                }
            }
        }

        private void UndoShoeHeight()
        {
            switch (this.HeelMode)
            {
                case HeelMode.Ground: if (_Body) _Body.transform.localPosition -= new Vector3(0, _ShoeHeightDiff, 0); break;
            }

            _ShoeHeightDiff = 0;
        }

        private void UpdateShoeHeight()
        {
            if (LeftToe != null && RightToe != null)
            {
                switch (this.HeelMode)
                {
                    case HeelMode.Ground: _Body.transform.localPosition += new Vector3(0, _ShoeHeightDiff, 0); break;
                }
            }
        }
    }
#endif
}
