/*
 * Declares the abstract contract for texture data with a dispose pattern, plus per-texture
 * sampling settings parsed from a parameter dictionary. TextureParameter.SetParameters fills its
 * fields from loosely typed values and then derives uvOffset from the scale and raw offset.
 * ToUVTransform copies the result into a UVTransform value, whose IsIdentity lets callers detect
 * the no-op case.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace EvdaFen.Fob
{
    public abstract class TextureData : IDisposable
    {
        public abstract int Width { get; protected set; }
        public abstract int Height { get; protected set; }

        public abstract void Decompress();

        public abstract bool HasUncompressedData { get; }
        public abstract Color[] GetUncompressedData();

        /// <summary>
        /// Dispose resources that might still persist, but being out of reference.
        /// </summary>
        public abstract void Destroy();

        protected TextureData() { }

        /// <summary>
        /// Sends both explicit disposal and finalization through Dispose(bool). Suppressing
        /// finalization after explicit disposal stops the finalizer from running it again.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Implement IDisposable.
        /// </summary>
        /// <param name="disposing">
        /// True if the Dispose method was called, false if it was the destructor.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls, and a finalizer run after Dispose, do
            // nothing, so Destroy runs at most once.
            if (disposed) return;

            if (disposing)
            {
                // Handle disposable objects (if there is any).
            }

            // Handle unmanaged resources. E.g. Destroy().
            Destroy();

            disposed = true;
        }

        // Use C# destructor syntax for finalization code.
        ~TextureData()
        {
            // Simply call Dispose(false).
            Dispose(false);
        }

        private bool disposed = false;
    
    }

    public class TextureParameter
    {
        public string texName = string.Empty;
        public TextureSlot texSlot;
        public Vector2 uvOffset = Vector2.zero;
        public Vector2 uvScale = Vector2.one;
        public TextureWrapMode wrapMode;
        public bool uMirror;
        public bool vMirror;
        /// <summary>
        /// Holds the raw offset from the parameters; the public uvOffset is derived from it in
        /// SetParameters.
        /// </summary>
        private Vector2 _uvOffset = Vector2.zero;
        public FilterMode filterMode = FilterMode.Bilinear;

        public UVTransform ToUVTransform()
        {
            UVTransform uvTransform;
            uvTransform.uvOffset = this.uvOffset;
            uvTransform.uvScale = this.uvScale;
            uvTransform.uMirror = this.uMirror;
            uvTransform.vMirror = this.vMirror;

            // Both axes tile together because a single wrapMode drives them.
            uvTransform.uTile = (wrapMode == TextureWrapMode.Repeat);
            uvTransform.vTile = (wrapMode == TextureWrapMode.Repeat);

            return uvTransform;
        }

        public void SetParameters(Dictionary<string, object> parameters)
        {
            object param;

            if (parameters.TryGetValue("filterType", out param))
            {
                // Values must be boxed bytes, because unboxing any other type throws. filterType 2
                // selects Point and any other value selects Trilinear.
                filterMode = ((byte)param != 2) ? FilterMode.Trilinear : FilterMode.Point;
            }

            // When uTile is present, its value decides wrapping for both axes and vTile is not
            // read.
            if (parameters.TryGetValue("uTile", out param) || parameters.TryGetValue("vTile", out param))
            {
                wrapMode = ((byte)param != 0) ? TextureWrapMode.Repeat : TextureWrapMode.Clamp;
            }

            if (parameters.TryGetValue("uMirror", out param))
            {
                uMirror = ((byte)param != 0) ? true : false;
            }

            if (parameters.TryGetValue("vMirror", out param))
            {
                vMirror = ((byte)param != 0) ? true : false;
            }            

            if (parameters.TryGetValue("uTiling", out param))
            {
                // Tiling and offset values must be boxed floats.
                uvScale.x = (float)param;
            }
            if (parameters.TryGetValue("vTiling", out param))
            {
                uvScale.y = (float)param;
            }

            if (parameters.TryGetValue("uOffset", out param))
            {
                _uvOffset.x = (float)param;
            }

            if (parameters.TryGetValue("vOffset", out param))
            {
                _uvOffset.y = (float)param;
            }

            // Centres the scaling on 0.5. With uTiling 2 and uOffset 0.1, uvOffset.x = 0.5 - 1/4 +
            // 0.1 = 0.35; with tiling 1 and no offset, it is 0. This runs on every call, even when
            // no key matched.
            uvOffset.x = 0.5f - 1f / (2f * uvScale.x) + _uvOffset.x;
            uvOffset.y = 0.5f - 1f / (2f * uvScale.y) + _uvOffset.y;
        }
    }

    public struct UVTransform
    {
        public Vector2 uvScale;
        public Vector2 uvOffset;
        public bool uTile;
        public bool vTile;
        public bool uMirror;
        public bool vMirror;

        public static UVTransform Identity
        {
            get
            {
                return new UVTransform { uvScale = Vector2.one, uvOffset = Vector2.zero, uTile = false, vTile = false, uMirror = false, vMirror = false };
            }
        }

        public bool IsIdentity
        {
            // Tiling flags are not compared, so a transform that differs only in uTile or vTile
            // still counts as identity.
            get { return (uvScale.x == 1 && uvScale.y == 1 && uvOffset.x == 0 && uvOffset.y == 0 && uMirror == false && vMirror == false); }
        }

    }

}
