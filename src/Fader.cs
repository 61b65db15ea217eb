/*
 * Fades a group of display objects with one alpha value. initialize sorts this object and each
 * child by the first supported component found and records a base alpha per child. Setting alpha
 * then writes base times alpha into each of them. Children that carry their own Fader are driven
 * through its alpha, so fades cascade down a hierarchy. Update reruns initialize when auto-update
 * is on and the direct child count no longer matches the array.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.UI;

using TMPro;

public class Fader : MonoBehaviour
{
    /// <summary>
    /// Current group multiplier; initialize may overwrite it from the first child's alpha.
    /// </summary>
    private float _alpha = 1f;

    public float alpha {
        get {
            return _alpha;
        }

        // Writes the value into this object's own component with a base of 1, then into each child
        // as its base times the value; a child with base 0.5 at alpha 0.4 gets 0.2. The loop
        // indexes the type and base arrays by child index, so initialize must have sized them from
        // the same children array.
        set {
            _alpha = value;

            setAlphaForElement(this.gameObject, ownObjectType, 1f, _alpha);

            for (int index = 0; index < children.Length; index++) {
                setAlphaForElement(children[index], faderObjectTypes[index], originalAlphas[index], _alpha);
            }
        }
    }

    /// <summary>
    /// Replaced by the direct children when autoPopulateChildren is set.
    /// </summary>
    public GameObject[] children;
    public bool autoPopulateChildren;
    public bool autoUpdateChildren;
    /// <summary>
    /// When set, each child's current alpha becomes its base, so the fade keeps their relative
    /// transparency; otherwise every base is 1.
    /// </summary>
    public bool preserveOriginalAlphaOfChildren;

    /// <summary>
    /// Parallel to children and filled by initialize.
    /// </summary>
    private FaderObjectType[] faderObjectTypes;
    private float[] originalAlphas;

    /// <summary>
    /// Maps each child's name to its index; a repeated name keeps the later index.
    /// </summary>
    private Hashtable childIndexByName;
    private FaderObjectType ownObjectType;

    public enum FaderObjectType
    {
        /// <summary>
        /// Zero, so fresh array slots, including those of null children, default to it.
        /// </summary>
        unsupported = 0,
        fader,
        sprite,
        image,
        text,
        text3d,
        textPro,
        text3dPro,
        tkAnimationAdapter,
        tkSprite,
        tkSlicedSprite
    }

    /// <summary>
    /// Building the tables in Awake means they exist before other components set alpha in Start.
    /// </summary>
    void Awake()
    {
        initialize();
    }

    void Update() {
        if (autoUpdateChildren && transform.childCount != children.Length) {
            initialize();
        }
    }

    /// <summary>
    /// Components are checked in a fixed order and the first match wins, so a child with both a
    /// Fader and a SpriteRenderer is treated as a Fader.
    /// </summary>
    public void initialize() {
        if (autoPopulateChildren) {
            children = new GameObject[transform.childCount];

            for (int i = 0; i < transform.childCount; i++) {
                children[i] = transform.GetChild(i).gameObject;
            }
        }

        childIndexByName = new Hashtable();

        // Both arrays are reallocated on each call, discarding earlier bases.
        faderObjectTypes = new FaderObjectType[children.Length];
        originalAlphas = new float[children.Length];

        if (children.Length > 0) {
            for (int i = 0; i < children.Length; i++) {
                // Null slots keep the unsupported type and a base of 0, and the setter leaves them
                // alone.
                if (children[i] == null) {
                    continue;
                }
                else if (children[i].GetComponent<Fader>() != null) {
                    faderObjectTypes[i] = FaderObjectType.fader;
                }
                else if (children[i].GetComponent<SpriteRenderer>() != null) {
                    faderObjectTypes[i] = FaderObjectType.sprite;
                }
                else if (children[i].GetComponent<Image>() != null) {
                    faderObjectTypes[i] = FaderObjectType.image;
                }
                else if (children[i].GetComponent<Text>() != null) {
                    faderObjectTypes[i] = FaderObjectType.text;
                }
                else if (children[i].GetComponent<TextMesh>() != null) {
                    faderObjectTypes[i] = FaderObjectType.text3d;
                }
                else if (children[i].GetComponent<TextMeshPro>() != null) {
                    faderObjectTypes[i] = FaderObjectType.text3dPro;
                }
                else if (children[i].GetComponent<tk2dAnimationAdapter>() != null) {
                    faderObjectTypes[i] = FaderObjectType.tkAnimationAdapter;
                }
                else if (children[i].GetComponent<tk2dSprite>() != null) {
                    faderObjectTypes[i] = FaderObjectType.tkSprite;
                }
                else if (children[i].GetComponent<tk2dSlicedSprite>() != null) {
                    faderObjectTypes[i] = FaderObjectType.tkSlicedSprite;
                }
                else {
                    faderObjectTypes[i] = FaderObjectType.unsupported;
                }

                originalAlphas[i] = preserveOriginalAlphaOfChildren ? getAlphaForElement(children[i], faderObjectTypes[i]) : 1f;
                childIndexByName[children[i].name] = i;
            }

            // Without preservation, the group alpha is read from the first child so the next write
            // continues from its current look; with preservation, the bases already hold the
            // children's alphas, so the group starts at 1.
            _alpha = preserveOriginalAlphaOfChildren ? 1f : getAlphaForElement(children[0], faderObjectTypes[0]);
        }

        // The Fader check is left out here because GetComponent would find this component itself,
        // and the setter would then keep assigning its own alpha endlessly.
        if (this.GetComponent<SpriteRenderer>() != null) {
            ownObjectType = FaderObjectType.sprite;
        }
        else if (this.GetComponent<Image>() != null) {
            ownObjectType = FaderObjectType.image;
        }
        else if (this.GetComponent<Text>() != null) {
            ownObjectType = FaderObjectType.text;
        }
        else if (this.GetComponent<TextMesh>() != null) {
            ownObjectType = FaderObjectType.text3d;
        }
        else if (this.GetComponent<TextMeshPro>() != null) {
            ownObjectType = FaderObjectType.text3dPro;
        }
        else if (this.GetComponent<tk2dAnimationAdapter>() != null) {
            ownObjectType = FaderObjectType.tkAnimationAdapter;
        }
        else if (this.GetComponent<tk2dSprite>() != null) {
            ownObjectType = FaderObjectType.tkSprite;
        }
        else if (this.GetComponent<tk2dSlicedSprite>() != null) {
            ownObjectType = FaderObjectType.tkSlicedSprite;
        }
        else {
            ownObjectType = FaderObjectType.unsupported;
        }
    }

    /// <summary>
    /// Unsupported types report 1, a neutral base.
    /// </summary>
    private float getAlphaForElement(GameObject faderObject, FaderObjectType faderObjectType) {
        switch (faderObjectType) {
            case FaderObjectType.fader:
                return faderObject.GetComponent<Fader>().alpha;
            case FaderObjectType.sprite:
                return faderObject.GetComponent<SpriteRenderer>().color.a;
            case FaderObjectType.image:
                return faderObject.GetComponent<Image>().color.a;
            case FaderObjectType.text:
                return faderObject.GetComponent<Text>().color.a;
            case FaderObjectType.text3d:
                return faderObject.GetComponent<TextMesh>().color.a;
            case FaderObjectType.text3dPro:
                return faderObject.GetComponent<TMPro.TextMeshPro>().color.a;
            case FaderObjectType.tkAnimationAdapter:
                return faderObject.GetComponent<tk2dAnimationAdapter>().color.a;
            case FaderObjectType.tkSprite:
                return faderObject.GetComponent<tk2dSprite>().color.a;
            case FaderObjectType.tkSlicedSprite:
                return faderObject.GetComponent<tk2dSlicedSprite>().color.a;
            default:
                return 1f;
        }
    }

    /// <summary>
    /// Color is a struct property, so each branch builds a new Color that keeps RGB and replaces
    /// alpha with originalAlpha times alpha.
    /// </summary>
    private void setAlphaForElement(GameObject faderObject, FaderObjectType faderObjectType, float originalAlpha, float alpha) {
        switch (faderObjectType) {
            case FaderObjectType.fader:
                Fader fader = faderObject.GetComponent<Fader>();
                // The nested Fader then multiplies this into its own children: parent alpha 0.5 on
                // a nested base of 0.8 gives it 0.4, and its children with base 1 get 0.4.
                fader.alpha = originalAlpha * alpha;
            break;

            case FaderObjectType.sprite:
                SpriteRenderer sprite = faderObject.GetComponent<SpriteRenderer>();
                sprite.color = new Color(sprite.color.r, sprite.color.g, sprite.color.b, originalAlpha * alpha);
            break;

            case FaderObjectType.image:
                Image image = faderObject.GetComponent<Image>();
                image.color = new Color(image.color.r, image.color.g, image.color.b, originalAlpha * alpha);
            break;

            case FaderObjectType.text:
                Text text = faderObject.GetComponent<Text>();
                text.color = new Color(text.color.r, text.color.g, text.color.b, originalAlpha * alpha);
            break;

            case FaderObjectType.text3d:
                Color color = faderObject.GetComponent<TextMesh>().color;
                faderObject.GetComponent<TextMesh>().color = new Color(color.r, color.g, color.b, originalAlpha * alpha);
            break;

            case FaderObjectType.text3dPro:
                color = faderObject.GetComponent<TextMeshPro>().color;
                faderObject.GetComponent<TextMeshPro>().color = new Color(color.r, color.g, color.b, originalAlpha * alpha);
            break;

            case FaderObjectType.tkAnimationAdapter:
                color = faderObject.GetComponent<tk2dAnimationAdapter>().color;
                faderObject.GetComponent<tk2dAnimationAdapter>().color = new Color(color.r, color.g, color.b, originalAlpha * alpha);
            break;

            case FaderObjectType.tkSprite:
                color = faderObject.GetComponent<tk2dSprite>().color;
                faderObject.GetComponent<tk2dSprite>().color = new Color(color.r, color.g, color.b, originalAlpha * alpha);
            break;
            case FaderObjectType.tkSlicedSprite:
                color = faderObject.GetComponent<tk2dSlicedSprite>().color;
                faderObject.GetComponent<tk2dSlicedSprite>().color = new Color(color.r, color.g, color.b, originalAlpha * alpha);
            break;

            default:
            break;
        }
    }
}
