/*
 * Adds wraparound move navigation to the children of a GridLayoutGroup. Refresh, called on child
 * changes, on re-enable or from outside, starts one ProcessChildren coroutine at a time, guarded
 * by processingChildren. That coroutine raises OnChildrenChange, waits for the end of the frame,
 * clears every child's UIGridGroupNavigator handlers, then attaches new handlers to the first
 * item, the last active item and the items on row edges and in the first and last rows. Awake maps
 * "previous/next" and "previous/next row" to concrete directions from the grid's start axis; each
 * handler selects the target through EventSystem.SetSelectedGameObject.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections;
using Lorrevia.Utils;

[RequireComponent(typeof(GridLayoutGroup))]
public class UIGridGroupNavigation : MonoBehaviour
{
    private GridLayoutGroup group;
    /// <summary>
    /// Set while a rebuild is pending so overlapping Refresh calls start only one coroutine.
    /// </summary>
    private bool processingChildren;
    /// <summary>
    /// Raised at the start of each rebuild, before the wait; navigators subscribed through SetOwner
    /// use it to drop themselves when their sibling index has moved.
    /// </summary>
    public event System.Action OnChildrenChange;
    /// <summary>
    /// One WaitForEndOfFrame instance is reused for every rebuild.
    /// </summary>
    private WaitForEndOfFrame wait;
    private MoveDirection toPreviousDir;
    private MoveDirection toNextDir;
    private MoveDirection toNextRowDir;
    private MoveDirection toPrevRowDir;

    void Awake()
    {
        group = GetComponent<GridLayoutGroup>();
        wait = new WaitForEndOfFrame();

        // With a horizontal start axis, items fill rows, so left and right move within a row and
        // up and down change rows; a vertical axis swaps the two pairs.
        switch (group.startAxis)
        {
            case GridLayoutGroup.Axis.Horizontal:
                toPreviousDir = MoveDirection.Left;
                toNextDir = MoveDirection.Right;
                toNextRowDir = MoveDirection.Down;
                toPrevRowDir = MoveDirection.Up;
                break;
            case GridLayoutGroup.Axis.Vertical:
                toPreviousDir = MoveDirection.Up;
                toNextDir = MoveDirection.Down;
                toNextRowDir = MoveDirection.Right;
                toPrevRowDir = MoveDirection.Left;
                break;
        }
    }

    void OnEnable()
    {
        // A rebuild cut off by deactivation left the flag set; it runs again now.
        if (processingChildren)
        {
            processingChildren = false;
            Refresh();
        }
    }

    void OnTransformChildrenChanged()
    {
        Refresh();
    }

    public void Refresh()
    {
        // Nothing starts while a rebuild is pending or while the object is inactive in the
        // hierarchy.
        if (!processingChildren && gameObject.activeInHierarchy)
        {
            processingChildren = true;
            StartCoroutine(ProcessChildren());
        }
    }
    /// <summary>
    /// Index of the first item in the last row, read by handlers when they run. Example: 8 active
    /// items with 3 per row give (8-1)/3*3 = 6.
    /// </summary>
    private int lastThreshold;
    private IEnumerator ProcessChildren()
    {
        processingChildren = true;
        if (OnChildrenChange != null)
        {
            OnChildrenChange();
        }

        // Waiting until the end of the frame lets several child changes in one frame share a
        // single rebuild.
        yield return wait;

        if (transform.childCount == 0)
        {
            processingChildren = false;
            yield break;
        }

        int childCount = transform.childCount;
        int activeChildCount = 0;
        int last = 0;
        for (int i = 0; i < childCount; ++i)
        {
            // last ends as the highest sibling index among active children.
            if (transform.GetChild(i).gameObject.activeSelf)
            {
                last = i;
                activeChildCount++;
            }
            UIGridGroupNavigator navigator = transform.GetChild(i).GetComponent<UIGridGroupNavigator>();
            if (navigator != null)
            {
                // Clearing old handlers before attaching new ones keeps moves from firing handlers
                // of earlier rebuilds.
                navigator.Reset();
            }
        }

        if (activeChildCount == 0)
        {
            processingChildren = false;
            yield break;
        }

        // constraintCount is taken as the number of items per row (or per column on a vertical
        // axis).
        int groupCount = group.constraintCount;
        lastThreshold = (activeChildCount -1) / groupCount * groupCount;
        // First item: previous wraps to the last item, next goes to index 1, and previous-row
        // jumps to the start of the last row.
        UIGridGroupNavigator firstItemController = transform.GetChild(0).gameObject.AddMissingComponent<UIGridGroupNavigator>();
        firstItemController.OnMoveAction += (direction) =>
        {
            if (direction == toPreviousDir)
            {
                EventSystem.current.SetSelectedGameObject(transform.GetChild(last).gameObject);
            }

            // A single child has no index 1; the last item's handler below wraps it to itself.
            if (direction == toNextDir && last > 0)
            {
                EventSystem.current.SetSelectedGameObject(transform.GetChild(1).gameObject);
            }

            if (direction == toPrevRowDir) // prev row
            {
                int threshold = lastThreshold;
                threshold = (threshold >= activeChildCount) ? activeChildCount - 1 : threshold;
                EventSystem.current.SetSelectedGameObject(transform.GetChild(threshold).gameObject);
            }
        };

        // Last item: next wraps to the first item, previous steps back one, and next-row selects
        // index lastThreshold.
        UIGridGroupNavigator lastItemController = transform.GetChild(last).gameObject.AddMissingComponent<UIGridGroupNavigator>();
        lastItemController.OnMoveAction += (direction) =>
        {
            if (direction == toNextDir)
            {
                EventSystem.current.SetSelectedGameObject(transform.GetChild(0).gameObject);
            }
            if (direction == toPreviousDir && last > 0)
            {
                EventSystem.current.SetSelectedGameObject(transform.GetChild(last-1).gameObject);
            }
            if (direction == toNextRowDir)
            {
                EventSystem.current.SetSelectedGameObject(transform.GetChild(lastThreshold).gameObject);
            }
        };

        // Index 0 is handled above. Example with 3 per row and 8 items: 1 and 2 get last-row
        // wrapping (2 also steps forward into row two), 3 steps back into row one, 5 steps
        // forward, and 6 and 7 get first-row wrapping (6 also steps back). Interior items of
        // middle rows get no handler.
        for (int i = 1; i < activeChildCount; ++i)
        {
            int indexInRow = i % groupCount;
            bool goToPreviousRow = false;
            bool goToNextRow = false;
            bool wrapToFirstRow = false;
            bool wrapToLastItem = false;

            // Items in the first row wrap "previous row" into the last row, and items in the last
            // row wrap "next row" into column indexInRow of the first.
            if (i < groupCount)
            {
                wrapToLastItem = true;
                // The right end of the first row steps forward into the next row.
                if (indexInRow == groupCount - 1) goToNextRow = true;

                setNavigator(i, activeChildCount, goToPreviousRow, goToNextRow, wrapToFirstRow, wrapToLastItem, indexInRow);
            }
            else if (i >= lastThreshold)
            {
                wrapToFirstRow = true;
                // The start of the last row steps back into the previous row.
                if (indexInRow == 0) goToPreviousRow = true;

                setNavigator(i, activeChildCount, goToPreviousRow, goToNextRow, wrapToFirstRow, wrapToLastItem, indexInRow);
            }
            else if (indexInRow == 0)
            {
                goToPreviousRow = true;
                setNavigator(i, activeChildCount, goToPreviousRow, goToNextRow, wrapToFirstRow, wrapToLastItem);
            }
            else if (indexInRow == groupCount - 1)
            {
                goToNextRow = true;
                setNavigator(i, activeChildCount, goToPreviousRow, goToNextRow, wrapToFirstRow, wrapToLastItem);
            }
        }

        processingChildren = false;
    }

    /// <summary>
    /// The row-step flags are exclusive, as are the two wrap flags; each chosen option adds one
    /// handler that captures index and indexInRow.
    /// </summary>
    void setNavigator(int index, int activeChildCount, bool goToPreviousRow, bool goToNextRow, bool wrapToFirstRow, bool wrapToLastItem, int indexInRow = 0)
    {
        UIGridGroupNavigator otherNavigator = transform.GetChild(index).gameObject.AddMissingComponent<UIGridGroupNavigator>();
        if (goToPreviousRow)
        {
            otherNavigator.OnMoveAction += (direction) =>
            {
                if (direction == toPreviousDir)
                {
                    // index-1 is the last item of the previous row.
                    EventSystem.current.SetSelectedGameObject(transform.GetChild(index-1).gameObject);
                }
            };
        }
        else if (goToNextRow)
        {
            otherNavigator.OnMoveAction += (direction) =>
            {
                // The last item, ending a single full row, has no next; its own handler wraps it.
                if (direction == toNextDir && index + 1 < activeChildCount)
                {
                    EventSystem.current.SetSelectedGameObject(transform.GetChild(index + 1).gameObject);
                }
            };
        }

        if (wrapToFirstRow)
        {
            otherNavigator.OnMoveAction += (direction) =>
            {
                if (direction == toNextRowDir)
                {
                    // Jumps to the same column in the first row.
                    EventSystem.current.SetSelectedGameObject(transform.GetChild(indexInRow).gameObject);
                }
            };
        }
        else if (wrapToLastItem)
        {
            otherNavigator.OnMoveAction += (direction) =>
            {
                if (direction == toPrevRowDir)
                {
                    // Same column in the last row, clamped because that row may be short: with 8
                    // items, 3 per row and column 2, min(6+2, 7) gives 7.
                    int indexToSelect = System.Math.Min((lastThreshold + indexInRow), activeChildCount - 1);
                    EventSystem.current.SetSelectedGameObject(transform.GetChild(indexToSelect).gameObject);
                }
            };
        }
    }
}
