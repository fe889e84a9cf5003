/*
 * Every frame, in the editor too, it resizes this widget to the bounds of the target's widgets
 * plus padding and moves it to follow the target. The widget is fetched in Start, which must run
 * before Update uses it.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(UIWidget))]
public class ContentSizeFitter : MonoBehaviour 
{
	public Transform target;
	/// <summary>
	/// Filled widget.
	/// </summary>
	UIWidget widget;

	public Rect padding;
	// Use this for initialization
	void Start () 
	{
		widget = GetComponent<UIWidget>();
	}
	
	// Update is called once per frame
	void Update () 
	{
		//Если существует target, то расчитать размеры контента
		if(target != null)
		{
			Bounds bounds = NGUIMath.CalculateRelativeWidgetBounds(target);
			Vector2 size = bounds.size;
			//устанавливаем размеры
			widget.width 	= (int)size.x + (int)padding.max.x;
			widget.height 	= (int)size.y + (int)padding.max.y;

			//отследить позицию таргета
			Vector3 pos = transform.localPosition;
			// The target's position in this widget's parent space, where the padding's pixels are.
			Vector3 targetPos = transform.parent != null ? transform.parent.InverseTransformPoint(target.position) : target.position;
			// Offsets the target position by minus padding.min plus half of padding.max, using
			// integer division. Example: a padding.max.x of 21 adds 10, not 10.5.
			pos.x = targetPos.x - (int)padding.min.x + (int)padding.max.x/2;
			pos.y = targetPos.y - (int)padding.min.y + (int)padding.max.y/2;

			transform.localPosition = pos;
		}
	}
}
