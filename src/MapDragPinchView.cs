/*
 * Forwards EventSystem drag and scroll events on this UI object to gameData signals. Drags go to
 * dragUISignal as phase 0 (begin), 1 (move) or 2 (end) with the screen position, and scrolling
 * goes to pinchUISignal as the scroll delta.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using strange.extensions.signal.impl;

public class MapDragPinchView : TabTale.GameView , IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler {

	[Inject] 
	public TabTale.Zenmenia.GameData gameData { get; set; }
	 
	public void OnBeginDrag (PointerEventData eventData)
	{
		gameData.dragUISignal.Dispatch(0, eventData.position);
	}
	public void OnDrag (PointerEventData eventData)
	{
		gameData.dragUISignal.Dispatch(1, eventData.position);
	}
	public void OnEndDrag (PointerEventData eventData)
	{
		gameData.dragUISignal.Dispatch(2, eventData.position);
	}
	public void OnScroll (PointerEventData eventData)
	{
		gameData.pinchUISignal.Dispatch(eventData.scrollDelta);
	}
}
