/*
 * Applies the public color and scale fields to a sibling tk2d sprite or text mesh every frame,
 * including in edit mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class tk2dAnimationAdapter : MonoBehaviour {
	tk2dBaseSprite sprite;
	tk2dTextMesh textMesh;

	public Color color = Color.white;
	public Vector3 scale = Vector3.one;

	void Start() {
		sprite = GetComponent<tk2dBaseSprite>();
		textMesh = GetComponent<tk2dTextMesh>();

		if (sprite != null) {
			// Seeds color from the component; a text mesh's color wins over a sprite's.
			color = sprite.color;
		}
		if (textMesh != null) {
			color = textMesh.color;
		}
	}

	void Update() {
		DoUpdate();
	}

	void DoUpdate() {
		if (sprite != null) {
			// Writes only when a value differs.
			if (sprite.color != color || sprite.scale != scale) {
				sprite.color = color;
				sprite.scale = scale;
			}
		}
		if (textMesh != null) {
			if (textMesh.color != color || textMesh.scale != scale) {
			    if (textMesh.color != color) {
			        textMesh.color = color;
			    }
			    if (textMesh.scale != scale) {
			        textMesh.scale = scale;
			    }
				// Commit runs once, after both fields are set.
				textMesh.Commit();
			}
		}
	}
}
