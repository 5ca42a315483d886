/*
 * Relays UI move events for one grid item to the handlers that UIGridGroupNavigation attaches;
 * Reset clears those handlers before each rebuild. After SetOwner, the navigator destroys itself
 * when the owner's children change and its sibling index no longer matches the one recorded in
 * Awake.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UIGridGroupNavigator : MonoBehaviour, IMoveHandler
{
    private int index;
    private UIGridGroupNavigation owner;

    public event System.Action<MoveDirection> OnMoveAction;

    void Awake()
    {
        index = transform.GetSiblingIndex();
    }

    public void OnMove(AxisEventData data)
    {
        if (OnMoveAction != null)
        {
            OnMoveAction(data.moveDir);
        }
    }

    public void Reset()
    {
        OnMoveAction = null;
    }

    public void SetOwner(UIGridGroupNavigation _owner)
    {
        owner = _owner;
        owner.OnChildrenChange += this.OnOwnerChangedChildren;
    }

    void OnDestroy()
    {
        if (owner != null)
        {
            // Unsubscribing keeps the owner's event from calling into a destroyed component.
            owner.OnChildrenChange -= this.OnOwnerChangedChildren;
        }
    }

    private void OnOwnerChangedChildren()
    {
        int newIndex = transform.GetSiblingIndex();
        if (newIndex != index)
        {
            Destroy(this);
        }
    }
}
