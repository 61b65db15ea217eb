// Stand-in for 2D Toolkit's sprites (tk2dBaseSprite, tk2dSprite, tk2dSlicedSprite, tk2dTiledSprite,
// tk2dSpriteDefinition, tk2dSpriteCollectionData; global namespace, the project's modified tk2d):
// a sprite keeps its collection, sprite id/name, colour, scale and size; nothing is drawn. The
// collections hold no art, so a collection knows every sprite name it is asked for.
using System.Collections.Generic;
using UnityEngine;

public abstract class tk2dBaseSprite : MonoBehaviour
{
    public enum Anchor
    {
        LowerLeft = 0,
        LowerRight = 2,
        MiddleLeft = 3,
        MiddleRight = 5,
        UpperLeft = 6,
        UpperRight = 8,
    }

    /// <summary>Pending asset-bundle sprite request (modified tk2d): the bundle asked for.</summary>
    public int bundleID;
    /// <summary>Pending asset-bundle sprite request (modified tk2d): the sprite name asked for.</summary>
    public string spriteName;

    private static tk2dSpriteCollectionData s_defaultCollection;

    private tk2dSpriteCollectionData _collection;
    private int _spriteId = -1;
    private Color _color = Color.white;
    private Vector3 _scale = Vector3.one;

    /// <summary>The sprite's collection; a sprite set up without one uses the shared blank collection.</summary>
    public tk2dSpriteCollectionData Collection
    {
        get
        {
            if (_collection == null)
            {
                if (s_defaultCollection == null)
                {
                    GameObject go = new GameObject("tk2dSpriteCollectionData");
                    DontDestroyOnLoad(go);
                    s_defaultCollection = go.AddComponent<tk2dSpriteCollectionData>();
                }
                _collection = s_defaultCollection;
            }
            return _collection;
        }
    }

    public int spriteId
    {
        get { return _spriteId; }
        set { _spriteId = value; }
    }

    public tk2dSpriteDefinition CurrentSprite => Collection.GetDefinition(_spriteId);

    public tk2dSpriteDefinition GetCurrentSpriteDef() => CurrentSprite;

    public Color color
    {
        get { return _color; }
        set { _color = value; }
    }

    public Vector3 scale
    {
        get { return _scale; }
        set { _scale = value; }
    }

    /// <summary>Flipped when the x scale is negative, as tk2d does.</summary>
    public bool FlipX
    {
        get { return _scale.x < 0f; }
        set { _scale = new Vector3(Mathf.Abs(_scale.x) * (value ? -1f : 1f), _scale.y, _scale.z); }
    }

    public void SetSprite(int newSpriteId)
    {
        _spriteId = newSpriteId;
    }

    public bool SetSprite(string name)
    {
        int id = Collection.GetSpriteIdByName(name, -1);
        if (id == -1)
        {
            return false;
        }
        _spriteId = id;
        return true;
    }

    public void SetSprite(tk2dSpriteCollectionData newCollection, int newSpriteId)
    {
        _collection = newCollection;
        _spriteId = newSpriteId;
    }

    public bool SetSprite(tk2dSpriteCollectionData newCollection, string name)
    {
        _collection = newCollection;
        return SetSprite(name);
    }

    /// <summary>Rebuilds the mesh in tk2d; there is no mesh here.</summary>
    public void Build()
    {
    }

    /// <summary>Local bounds: the sprite's size (one unit square unless it has dimensions) times the scale.</summary>
    public Bounds GetBounds()
    {
        Vector2 size = LocalSize();
        Vector2 offset = AnchorOffset();
        float w = size.x * Mathf.Abs(_scale.x);
        float h = size.y * Mathf.Abs(_scale.y);
        return new Bounds(new Vector3(w * offset.x, h * offset.y, 0f), new Vector3(w, h, 0f));
    }

    /// <summary>Size in units before scaling.</summary>
    protected virtual Vector2 LocalSize() => new Vector2(1f, 1f);

    /// <summary>Centre offset as a fraction of the size (0,0 for a centred sprite).</summary>
    protected virtual Vector2 AnchorOffset() => new Vector2(0f, 0f);
}

public class tk2dSprite : tk2dBaseSprite
{
}

public class tk2dSlicedSprite : tk2dBaseSprite
{
    // tk2d collections default to 100 pixels a unit.
    private const float PixelsPerUnit = 100f;

    private Vector2 _dimensions = new Vector2(50f, 50f);
    private Anchor _anchor = Anchor.LowerLeft;

    /// <summary>Size in pixels.</summary>
    public Vector2 dimensions
    {
        get { return _dimensions; }
        set { _dimensions = value; }
    }

    public Anchor anchor
    {
        get { return _anchor; }
        set { _anchor = value; }
    }

    protected override Vector2 LocalSize() => new Vector2(_dimensions.x / PixelsPerUnit, _dimensions.y / PixelsPerUnit);

    protected override Vector2 AnchorOffset()
    {
        int a = (int)_anchor;
        // Columns left/centre/right and rows lower/middle/upper, as tk2d numbers its anchors.
        return new Vector2(0.5f - (a % 3) * 0.5f, 0.5f - (a / 3) * 0.5f);
    }
}

public class tk2dTiledSprite : tk2dBaseSprite
{
}

public class tk2dSpriteDefinition
{
    public string name;
}

public class tk2dSpriteCollectionData : MonoBehaviour
{
    private static readonly tk2dSpriteDefinition s_noSprite = new tk2dSpriteDefinition { name = string.Empty };

    private readonly List<tk2dSpriteDefinition> _definitions = new List<tk2dSpriteDefinition>();

    /// <summary>The id of the named sprite; a name not seen before is added, an empty name is not found.</summary>
    public int GetSpriteIdByName(string name, int defaultValue)
    {
        if (string.IsNullOrEmpty(name))
        {
            return defaultValue;
        }
        int id = _definitions.FindIndex(d => d.name == name);
        if (id == -1)
        {
            _definitions.Add(new tk2dSpriteDefinition { name = name });
            id = _definitions.Count - 1;
        }
        return id;
    }

    internal tk2dSpriteDefinition GetDefinition(int id)
    {
        return id >= 0 && id < _definitions.Count ? _definitions[id] : s_noSprite;
    }
}
