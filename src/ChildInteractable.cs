/*
 * Stands in for another Interactable: hover and click events on this object are forwarded to
 * parent, while the outline toggled is this object's own.
 */
using UnityEngine;
 
public class ChildInteractable : Interactable
{
    public Interactable parent;
 
 
    #region runtime
    protected override void Awake() {
        base.Awake();
    }
 
    protected override void Start() {
        base.Start();
    }
 
    protected override void Update() {
        base.Update();
    }
    #endregion
 
    #region events
    /// <summary>
    /// Hover paths log and skip when parent is unassigned.
    /// </summary>
    public override void OnMouseHover() {
        if (parent == null) {
            Debug.LogError("(ChildInteractable) Error highlighting object. Parent object is null!");
            return;
        }
        parent.OnMouseHover();
    }
 
    public override void OnMouseUnHover() {
        if (parent == null) {
            Debug.LogError("(ChildInteractable) Error highlighting object. Parent object is null!");
            return;
        }
        parent.OnMouseUnHover();
    }

    /// <summary>
    /// Click forwarding has no null check, so parent must be assigned before clicks arrive.
    /// </summary>
    public override void OnLeftClick() {
        parent.OnLeftClick();
    }

    public override void OnRightClick() {
        parent.OnRightClick();
    }
    #endregion
 
    #region outline
    /// <summary>
    /// Toggles only this object's outline component, not the parent's.
    /// </summary>
    protected override void HighlightObject() {
        outlineScript.enabled = true;
    }
 
    protected override void UnHighlightObject() {
        outlineScript.enabled = false;
    }
    #endregion
}
