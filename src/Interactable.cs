using System.Linq;
using UnityEngine;

public class Interactable : MonoBehaviour
{
	protected Outline outlineScript;

	#region runtime
	protected virtual void Awake()
	{
		outlineScript = GetComponent<Outline>();
	}

	protected virtual void Start()
	{
		UnHighlightObject();
	}

	protected virtual void Update()
	{
	}

	void OnMouseEnter()
	{
		OnMouseHover();
	}

	void OnMouseExit()
	{
		OnMouseUnHover();
	}

	void OnMouseOver()
	{
		if (Input.GetMouseButtonDown(0))
			OnLeftClick();
		if (Input.GetMouseButtonDown(1))
			OnRightClick();
	}
	#endregion

	#region events
	public virtual void OnMouseHover()
	{
		HighlightObject();
	}

	public virtual void OnMouseUnHover()
	{
		UnHighlightObject();
	}

	public virtual void OnLeftClick()
	{
		Debug.Log("(Interactable) Left click on " + name);
	}

	public virtual void OnRightClick()
	{
		Debug.Log("(Interactable) Right click on " + name);
	}
	#endregion

	#region outline
	// The object's own outline, and those of its parts.
	protected virtual void HighlightObject()
	{
		outlineScript.enabled = true;
		foreach (var child in Children())
			child.HighlightObject();
	}

	protected virtual void UnHighlightObject()
	{
		outlineScript.enabled = false;
		foreach (var child in Children())
			child.UnHighlightObject();
	}

	ChildInteractable[] Children()
	{
		return FindObjectsOfType<ChildInteractable>().Where(child => child.parent == this).ToArray();
	}
	#endregion
}
