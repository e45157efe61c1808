/*
 * Shows one frame of a sprite animation through the CanvasRenderer, so it can be drawn and masked
 * as UI. On enable or SetSprite, Init makes sure a MeshFilter and MeshRenderer exist, builds a
 * mesh for the animation's first sprite, and makes a material with a maskable shader. ResetData
 * then hands that mesh and material to the CanvasRenderer. OnDisable detaches both and disposes
 * the mesh.
 */
using UnityEngine;

[RequireComponent(typeof(CanvasRenderer))]
[ExecuteInEditMode]
public class PPMaskableSprite : MonoBehaviour
{
    public PPSpriteBundle spriteBundle; //Sprite bundle that contains sprite animation with "startSprite" name
    public string startSprite; //Name of sprite animation that is used for first rendered sprite

    private PPSpriteInfo _sprite;
    private PPSpriteAtlas _atlas;
    private PPSpriteMesh _mesh;
    private MeshFilter _meshFilter;
    private Renderer _meshRenderer;
    private Material _material;

    /// <summary>
    /// Scale and offset are only read when Init builds the mesh, so changing them takes effect on
    /// the next enable or SetSprite.
    /// </summary>
    public Vector2 startScale = Vector2.one;
    public Vector2 startOffset = Vector2.zero; 
    
    public void SetSprite(string spriteName)
    {
        startSprite = spriteName;
        Init();
        ResetData();
    }

    void ResetData()
    {
        CanvasRenderer cr = GetComponent<CanvasRenderer>();
        // Needs Init first, since it reads the mesh Init put on the filter.
        cr.SetMesh(_meshFilter.sharedMesh);
        cr.materialCount = 1;
        cr.SetMaterial(_material, 0);
    }
    void OnEnable()
    {
        Init();
        ResetData();
    }

    private void Init()
    {
        _meshFilter = this.gameObject.GetComponent<MeshFilter>();
        if (_meshFilter == null)
        {
            _meshFilter = this.gameObject.AddComponent<MeshFilter>();
        }
        _meshRenderer = this.gameObject.GetComponent<MeshRenderer>();
        if (_meshRenderer == null)
        {
            _meshRenderer = this.gameObject.AddComponent<MeshRenderer>();
        }

        PPSpriteAnimation anim;
        // If no animation matches, _atlas and _sprite keep their earlier values, so the last found
        // sprite is rebuilt.
        if (spriteBundle.FindAnimation(startSprite, out anim))
        {
            _atlas = anim.atlas;
            // Only the animation's starting frame is used.
            _sprite = _atlas.sprites[anim.startIndex];
        }

        if (_atlas != null && _sprite != null)
        {
            _mesh = new PPSpriteMesh(_sprite, _atlas, startScale, startOffset, Color.white);
            _meshFilter.mesh = _mesh.mesh;
            // Copied so setting the shader leaves the atlas's own material unchanged.
            _material = new Material(_atlas.AcquireMaterial().material);
            _material.shader = Shader.Find("RalteNex/Sprite Maskable Alpha R");
            _meshRenderer.material = _material;
        }
    }

    void OnDisable()
    {
        if (_meshFilter != null)
        {
            _meshFilter.mesh = null;
        }
        if (_meshRenderer != null)
        {
            _meshRenderer.sharedMaterial = null;
        }
        CanvasRenderer cr = GetComponent<CanvasRenderer>();
        cr.SetMesh(null);
        cr.materialCount = 0;
        cr.Clear();

        // Disposed only after the filter and CanvasRenderer have let go of it.
        if (_mesh != null)
        {
            _mesh.Dispose();
            _mesh = null;
        }
        if (_material != null)
        {
            _material = null;
        }
    }
}
