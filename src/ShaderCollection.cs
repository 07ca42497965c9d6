/*
 * Holds the scene's shared avatar shaders and material behind a static Instance that stays null
 * until Start runs. Start then prewarms the variant collection and, when a default material is
 * assigned, takes its shader.
 */
using UnityEngine;

public class ShaderCollection : MonoBehaviour
{
		public Shader DefaultAvatarStandardShader;
	
	
		public ShaderVariantCollection ShaderVariants;
		public Material DefaultAvatarMaterial;
		static ShaderCollection _Instance;
		public static ShaderCollection Instance {
				get {
						return _Instance;
				}
		}
	
	
		// Use this for initialization
		void Start ()
		{
				_Instance = this;
				if (ShaderVariants != null) {
						ShaderVariants.WarmUp ();
				}
				if (DefaultAvatarMaterial != null) {
						// A material assigned in the inspector overrides whatever shader was set
						// directly on this field.
						DefaultAvatarStandardShader = DefaultAvatarMaterial.shader;
				}
		}
	
		// Update is called once per frame
		void Update ()
		{
		}
	
		[ContextMenu("AddToShaderVariant")]
		public void AddToShaderVariants ()
		{
		}
}
