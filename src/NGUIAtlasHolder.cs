/*
 * A plain data class, not a component, that pairs an NGUI atlas prefab with a texture and a
 * material.
 */
using UnityEngine;

public class NGUIAtlasHolder
{
    #region Public fields

    public UIAtlas Prefab;
    public Texture2D Tex;
    public Material Mat;

    #endregion Public fields
}
