/*
 * Arranges the children of a RectTransform on a circle and turns the whole ring about z so that a
 * chosen child lands on a mark angle. Start places the children offsetAngle degrees apart, at half
 * the rect width from the centre. StartScroll, Scrolling and EndScroll turn the ring while a drag
 * lasts, pull it back when it passes its limits, and then snap to the nearest child. Every
 * ScrollTo goes through RefreshChildsAndGetAngle, which spreads the children around the selection,
 * clicks the selected child's Button and returns the ring angle.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class CircularScrollView : MonoBehaviour
{
	public bool snapChild = true;
	/// <summary>
	/// Angle in degrees, about z, where the selected child comes to rest; vMark is that point at
	/// the ring's radius.
	/// </summary>
	public float markAngle;
	public float elasticFactor = 1;
	public float offsetAngle;
	/// <summary>
	/// Extra gap around the selected child, as a fraction of offsetAngle.
	/// </summary>
	public float selectedOffset;

	Transform[] childs;
	float radius;
	/// <summary>
	/// -1 until the first ScrollTo; after that it holds the sibling index last scrolled to.
	/// </summary>
	int lastIndex = -1;
	/// <summary>
	/// Pointer angle from the previous drag event, so each Scrolling call turns the ring only by
	/// the change.
	/// </summary>
	float prevAngle;
	float origin;
	Vector3 vMark;

	[HideInInspector]
	public bool IsInvoking;

	void Start()
	{
		radius = ((RectTransform)transform).sizeDelta.x * 0.5f;

		for (int i = 0; i < transform.childCount; i++)
        {
			Transform child = transform.GetChild(i);
			child.gameObject.AddComponent<CircularScrollChild>();
			child.localPosition = Quaternion.Euler(0, 0, i * offsetAngle) * new Vector3(0, radius, 0);
		}

		transform.rotation = Quaternion.Euler(0, 0, origin + markAngle);
		vMark = Quaternion.Euler(0, 0, markAngle) * new Vector3(0, radius, 0);
	}

    void Update()
	{
	}

	/// <summary>
	/// Runs the layout again on the current selection, or on child 0 if nothing was selected yet,
	/// so the selected child's onClick fires again.
	/// </summary>
	public CircularScrollChild AddChild(Transform child)
    {
		child.SetParent(transform);
		child.transform.localScale = Vector3.one;
		var childComponent = child.gameObject.AddComponent<CircularScrollChild>();

		if (lastIndex == -1)
        {
			ScrollTo(0);
			return childComponent;
		}
		ScrollTo(lastIndex);
		return childComponent;
	}

	void RefreshChilds()
	{
		for (int i = 0; i < transform.childCount; i++)
		{
			float z = i * offsetAngle;

			// Before any selection, children after the first are pushed out by half the selection
			// gap, as in the index-0 layout.
			if (lastIndex == -1 && i > 0)
            {
				z += offsetAngle * selectedOffset * 0.5f;
			}

			transform.GetChild(i).localPosition = Quaternion.Euler(0, 0, z) * new Vector3(0, radius, 0);
		}

		transform.DORotateQuaternion(Quaternion.Euler(0, 0, origin + markAngle), 0.4f);
	}

	float RefreshChildsAndGetAngle(int index)
	{
		float zAngle = 0;

		for (int n = 0; n < transform.childCount; n++)
		{
			Transform child = transform.GetChild(n);
			float z = n * offsetAngle;

			// Only a selected child other than child 0 gets the full gap; for index 0, or an index
			// that matches no child, zAngle stays 0.
			if (n == index)
            {
                if (index > 0)
                {
					z += offsetAngle * selectedOffset;
					zAngle = z;
				}
				
				IsInvoking = true;
				// The selected child needs a Button; without one GetComponent returns null and
				// this line throws.
				child.GetComponent<Button>().onClick.Invoke();
				IsInvoking = false;
			}
			else if (n > index)
            {
				// Children before the selection keep plain spacing. Example: offsetAngle 30,
				// selectedOffset 0.5, index 2 gives 0, 30, 75, 120, 150 and returns origin +
				// markAngle - 75, which turns child 2 onto the mark.
				if (index == 0)
                {
					z += offsetAngle * selectedOffset * 0.5f;
				}
				else
                {
					z += offsetAngle;
				}
			}

			child.DOLocalMove(Quaternion.Euler(0, 0, z) * new Vector3(0, radius, 0), 0.2f);
		}
		return origin + markAngle - zAngle;
	}

	public void StartScroll(PointerEventData eventData)
	{
		Vector2 screenPoint = eventData.position;
		Vector2 point = transform.position;

		Vector2 dir = screenPoint - point;
		// The signed angle (counter-clockwise positive) turns the ring the way the pointer goes
		// on either half of it.
		prevAngle = Vector2.SignedAngle(Vector2.up, dir);
	}
	
	public void Scrolling(PointerEventData eventData)
	{
		float scrollSpeed = 10;

		Vector2 screenPoint = eventData.position;
		Vector2 point = transform.position;

		Vector2 dir = screenPoint - point;
		float angle = Vector2.SignedAngle(Vector2.up, dir);

		transform.RotateAroundZ((angle - prevAngle) * scrollSpeed);

		prevAngle = angle;

		// Signed z runs from -180 to 180, where eulerAngles would wrap -10 to 350 and break the
		// limit tests below.
		var euler = GetSignedEulerAngle(transform.rotation) * Mathf.Rad2Deg;
		float z = euler.z;
		// One offsetAngle per child below the rest angle; 5 children at 30 degrees with markAngle
		// 0 give -150.
		float limitMin = -(transform.childCount * 1f) * offsetAngle + (origin + markAngle);

		// Past a limit the ring is pulled back by a Slerp step of deltaTime * elasticFactor * 5 on
		// each drag event, not clamped.
		if (z > origin + markAngle)
		{
			transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.Euler(0, 0, origin + markAngle), Time.deltaTime * elasticFactor * 5);
		}
		else if (z < limitMin)
		{
			transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.Euler(0, 0, limitMin), Time.deltaTime * elasticFactor * 5);
		}
	}
	
	public void EndScroll(PointerEventData eventData)
	{
		if (snapChild)
		{
			// A child farther than 1000 units from the mark never wins; child 0 is the fallback.
			var minDistance = 1000f;
			var minIndex = 0;

			for (int i = 0; i < transform.childCount; i++)
			{
				var child = transform.GetChild(i);
				// Turns the child's local position by the ring's current angle, then measures its
				// distance to the mark.
				var dist = (Quaternion.Euler(0, 0, transform.rotation.eulerAngles.z) * child.localPosition - vMark).magnitude;

				if (dist < minDistance)
				{
					minDistance = dist;
					minIndex = i;
				}
			}
			ScrollTo(minIndex);
		}
	}

	public void ScrollTo(Transform child)
	{
		// The index matches the layout only when child is a direct child of this ring.
		int index = child.GetSiblingIndex();
		float angle;

		angle = RefreshChildsAndGetAngle(index);

		lastIndex = index;

		transform.DORotateQuaternion(Quaternion.Euler(0, 0, angle), 0.4f);
	}

	public void ScrollTo(int index)
	{
		float angle = 0;

		angle = RefreshChildsAndGetAngle(index);

		lastIndex = index;
		transform.DORotateQuaternion(Quaternion.Euler(0, 0, angle), 0.4f);
	}

	/// <summary>
	/// The result is in radians, and its z is the turn about z. sinPitch values at 1 or beyond are
	/// clamped to plus or minus pi/2, where Asin would give NaN.
	/// </summary>
	static Vector3 GetSignedEulerAngle(Quaternion q)
	{
		float pitch = 0;
		float yaw = 0;

		var sinRoll = 2f * (q.w*q.x + q.y*q.z);
		var cosRoll = 1f - 2f * (q.x*q.x + q.y*q.y);
		var roll = Mathf.Atan2(sinRoll, cosRoll);

		var sinPitch = 2f * (q.w * q.y - q.z * q.x);
		if (Mathf.Abs(sinPitch) >= 1)
		{
			if (sinPitch < 0)
				pitch = -Mathf.PI / 2;
			else
				pitch = Mathf.PI / 2;
		}
		else
			pitch = Mathf.Asin(sinPitch);
		
		var sinYaw = 2f * (q.w * q.z + q.x * q.y);
		var cosYaw = 1f - 2f * (q.y * q.y + q.z * q.z);
		yaw = Mathf.Atan2(sinYaw, cosYaw);

		return new Vector3(roll, pitch, yaw);
	}
}
