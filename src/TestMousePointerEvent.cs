/*
 * Replaces the EventTrigger callbacks with empty overrides that never call the base methods. As a
 * result, entries set on this trigger for those events never run. OnEnter and OnExit are extra
 * public methods with no body.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TestMousePointerEvent : EventTrigger
{
    /// <summary>
    /// Plain public methods, not EventTrigger overrides.
    /// </summary>
    public void OnEnter()
    {
    }

    public void OnExit()
    {
    }
    // PointerEvents

    public override void OnBeginDrag(PointerEventData data)
    {
    }

    public override void OnCancel(BaseEventData data)
    {
    }

    public override void OnDeselect(BaseEventData data)
    {
    }

    public override void OnDrag(PointerEventData data)
    {
    }

    public override void OnDrop(PointerEventData data)
    {
    }

    public override void OnEndDrag(PointerEventData data)
    {
    }

    /// <summary>
    /// Called when a press may become a drag, before OnBeginDrag.
    /// </summary>
    public override void OnInitializePotentialDrag(PointerEventData data)
    {
    }

    public override void OnMove(AxisEventData data)
    {
    }

    public override void OnPointerClick(PointerEventData data)
    {
    }

    public override void OnPointerDown(PointerEventData data)
    {
    }

    public override void OnPointerEnter(PointerEventData data)
    {
    }

    public override void OnPointerExit(PointerEventData data)
    {
    }

    public override void OnPointerUp(PointerEventData data)
    {
    }

    public override void OnScroll(PointerEventData data)
    {
    }

    public override void OnSelect(BaseEventData data)
    {
    }

    public override void OnSubmit(BaseEventData data)
    {
    }

    /// <summary>
    /// Called every frame while this object is selected.
    /// </summary>
    public override void OnUpdateSelected(BaseEventData data)
    {
    }
}
