/*
 * Every frame, including in edit mode, eases this RectTransform's sizeDelta toward its content's
 * size plus offset. The content is the first child's first child or, if the first child has no
 * children, the first child itself. Each axis follows its own mode. The clamp mode bounds the
 * result between minSize and a maximum that can be scaled by the root's scale.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class ChildSizeFitter : MonoBehaviour {
	/// <summary>
	/// Only PreferredSize and PreferredClampSize change an axis in Update; any other value keeps
	/// the current size on that axis.
	/// </summary>
	private enum Type{
		Unconstrained = 0,
		MinSize = 1,
		PreferredSize = 2,
		PreferredClampSize = 3
	}
	[SerializeField] private Type horizontalFit;
	[SerializeField] private Type verticalFit;

	[SerializeField] private Vector2 offset;
	[SerializeField] private Vector2 minSize;
	[SerializeField] private Vector2 maxSize;
	[SerializeField] private bool useCanvasScaler;

	private RectTransform rectTransform;
	private RectTransform childRectTransform;

	/// <summary>
	/// Velocity that SmoothDamp carries from one frame to the next.
	/// </summary>
	private Vector2 vVel = Vector2.zero;
	private float fScale;
	private Vector2 vMaxSize;
	void Start () {
		rectTransform = GetComponent<RectTransform>();
		if(transform.childCount > 0)
		{
			Transform childTransform = transform.GetChild(0);
			if(childTransform.childCount > 0)
			{
				childRectTransform = childTransform.GetChild(0).GetComponent<RectTransform>();
			}else{
				childRectTransform = childTransform.GetComponent<RectTransform>();
			}
		}else{
			childRectTransform = null;
		}

		// fScale is 0.01 divided by the root's x scale. With useCanvasScaler, the clamp uses maxSize
		// multiplied by it; the serialized maxSize stays as set. A root scale of 0.005 doubles it.
		fScale = 0.01f / transform.root.localScale.x;
		vMaxSize = maxSize;
		if(useCanvasScaler)
		{
			vMaxSize *= fScale;
		}
	}
	
	void Update () {
		// Looks again each frame until a child exists, and keeps the size until then.
		if(null == childRectTransform)
		{
			if(transform.childCount > 0)
			{
				Transform childTransform = transform.GetChild(0);
				if(childTransform.childCount > 0)
				{
					childRectTransform = childTransform.GetChild(0).GetComponent<RectTransform>();
				}else{
					childRectTransform = childTransform.GetComponent<RectTransform>();
				}
			}else{
				childRectTransform = null;
			}
			if(null == childRectTransform)
			{
				return;
			}
		}
		float width = rectTransform.sizeDelta.x;
		float height = rectTransform.sizeDelta.y;
		if(horizontalFit == Type.PreferredSize)
		{
			width = childRectTransform.sizeDelta.x;
		}

		if(verticalFit == Type.PreferredSize)
		{
			height = childRectTransform.sizeDelta.y;
		}
		if(horizontalFit == Type.PreferredClampSize)
		{
			width = childRectTransform.sizeDelta.x;

			// The bounds apply to width plus offset. The upper bound is skipped unless vMaxSize
			// exceeds minSize, so a zero maxSize leaves it open. For example, a child of 300,
			// offset 20, min 100 and max 250 give a width of 230 and a target of 250.
			if(width + offset.x < minSize.x)
			{
				width = minSize.x - offset.x;
			}
			if(vMaxSize.x > minSize.x)
			{
				if(width + offset.x > vMaxSize.x)
				{
					width = vMaxSize.x - offset.x;
				}
			}
		}

		if(verticalFit == Type.PreferredClampSize)
		{
			height = childRectTransform.sizeDelta.y;

			if(height + offset.y < minSize.y)
			{
				height = minSize.y - offset.y;
			}
			if(vMaxSize.y > minSize.y)
			{
				if(height + offset.y > vMaxSize.y)
				{
					height = vMaxSize.y - offset.y;
				}
			}
		}
		// SmoothDamp with a smooth time of 0.1 reaches the target over several frames instead of
		// snapping to it.
		rectTransform.sizeDelta = Vector2.SmoothDamp(rectTransform.sizeDelta, new Vector2(width, height) + offset, ref vVel, 0.1f);
	}
}
