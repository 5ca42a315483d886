/*
 * Scrolls a ScrollRect's content so that a selected widget lies inside the viewport mask. Widgets
 * are collected from the viewport's children, a given transform, a list or an array, and each gets
 * a UISelectedElementToCenter tracker whose OnSelected callback centers on that widget. If a
 * widget is already selected during setup, centering is put off one frame by a coroutine, and any
 * later selection cancels that pending run. The content moved is the parent of the first widget,
 * and scroll margins come from the first LayoutGroup found under this object.
 */
using Lorrevia.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(ScrollRect))]
public class UICenterOnSelected : MonoBehaviour
{
    private List<Selectable> widgets = new List<Selectable>(10);
    private ScrollRect scrollRect;
    private RectTransform mask;
    private RectTransform content;
    private RectOffset padding;
    private IEnumerator centerContentDelayedCoroutine;

    private void Start()
    {
        scrollRect = GetComponent<ScrollRect>();
        mask = GetComponent<RectTransform>();
        // Collect from the viewport only if a public overload has not already supplied widgets;
        // scrollRect must be assigned first because SetWidgets() reads its viewport.
        if (widgets.Count == 0)
        {
            SetWidgets();
        }

        // Get padding from child layout group
        padding = new RectOffset();
        // Without a LayoutGroup the margins stay at the zeros of the new RectOffset.
        var layoutGroup = GetComponentInChildren<LayoutGroup>();
        if (layoutGroup != null)
        {
            padding = layoutGroup.padding;
        }
    }

    public void SetWidgets(Transform transform)
    {
        widgets.Clear();
        transform.GetComponentsInChildren(widgets);
        SetWidgetsInternal();
    }

    public void SetWidgets()
    {
        widgets.Clear();
        scrollRect.viewport.GetComponentsInChildren(widgets);
        SetWidgetsInternal();
    }

    public void SetWidgets(List<Selectable> widgets)
    {
        this.widgets.Clear();
        // The items are copied into this component's own list, so a later Clear here leaves the
        // caller's list untouched.
        this.widgets.AddRange(widgets);
        SetWidgetsInternal();
    }

    public void SetWidgets(Selectable[] widgets)
    {
        this.widgets.Clear();
        this.widgets.AddRange(widgets);
        SetWidgetsInternal();
    }

    private void SetWidgetsInternal()
    {
        // An empty set leaves content null and hooks up no trackers.
        if (widgets == null || widgets.Count <= 0)
        {
            content = null;
            return;
        }
        // Every widget is assumed to share this parent, so shifting it moves them all together.
        content = widgets[0].transform.parent.GetComponent<RectTransform>();
        for (int i = 0, len = widgets.Count; i < len; ++i)
        {
            UISelectedElementToCenter centerTracker = widgets[i].gameObject.AddMissingComponent<UISelectedElementToCenter>();
            // Dropping earlier handlers keeps repeated SetWidgets calls from stacking callbacks on
            // the same tracker.
            centerTracker.ClearOnSelected();
            // Copies the widget's transform so that each closure keeps its own target.
            var target = widgets[i].transform as RectTransform;
            centerTracker.OnSelected += () =>
            {
                // A newer selection wins: the deferred centering is stopped so it cannot move the
                // content after this one.
                if (centerContentDelayedCoroutine != null)
                {
                    StopCoroutine(centerContentDelayedCoroutine);
                    centerContentDelayedCoroutine = null;
                }
                CenterContent(target);
            };

            // An already-selected widget gets no new OnSelect, so centering is scheduled here; the
            // object must be active because coroutines cannot start on an inactive object.
            if (EventSystem.current.currentSelectedGameObject == widgets[i].gameObject &&
                gameObject.activeInHierarchy)
            {
                centerContentDelayedCoroutine = CenterContentDelayed(widgets[i].transform as RectTransform);
                StartCoroutine(centerContentDelayedCoroutine);
            }
        }
    }

    private IEnumerator CenterContentDelayed(RectTransform rt)
    {
        // Waits one frame before measuring positions.
        yield return null;
        if (rt != null)
        {
            CenterContent(rt);
        }
        // Clearing the handle keeps a later selection from stopping a coroutine that has already
        // finished.
        centerContentDelayedCoroutine = null;
    }
    /// <summary>
    /// GetWorldCorners fills bottom-left, top-left, top-right, bottom-right. The ratio turns a
    /// world-space overshoot into the content's local units, e.g. a widget 100 units tall spanning
    /// 0.5 world units gives 200, so a 0.1 overshoot moves the content 20 plus padding.
    /// </summary>
    private void CenterContent(RectTransform t)
    {
        var w = t.sizeDelta.x;
        var h = t.sizeDelta.y;

        Vector3[] scrollRectCorners = new Vector3[4];
        mask.GetWorldCorners(scrollRectCorners);

        Vector3[] selectCorners = new Vector3[4];
        t.GetWorldCorners(selectCorners);
        float scrollScreenRatio = h / (selectCorners[1].y - selectCorners[0].y);

        // Only the first edge found outside the mask is corrected on each axis.
        if (scrollRect.vertical)
        {
            // The widget's bottom is below the mask's bottom, so the content moves up by the
            // overshoot plus the bottom margin.
            if (selectCorners[0].y < scrollRectCorners[0].y)
            {
                var difference = scrollRectCorners[0].y - selectCorners[0].y;
                difference *= scrollScreenRatio;
                content.anchoredPosition += new Vector2(0, difference + padding.bottom);
            }
            else if (selectCorners[3].y < scrollRectCorners[3].y)
            {
                var difference = scrollRectCorners[3].y - selectCorners[3].y;
                difference *= scrollScreenRatio;
                content.anchoredPosition += new Vector2(0, difference + padding.bottom);
            }
            else if (selectCorners[1].y > scrollRectCorners[1].y)
            {
                // The widget's top is above the mask's top, so the content moves down by the
                // overshoot plus the top margin.
                var difference = selectCorners[1].y - scrollRectCorners[1].y;
                difference *= scrollScreenRatio;
                content.anchoredPosition -= new Vector2(0, difference + padding.top);
            }
            else if (selectCorners[2].y > scrollRectCorners[2].y)
            {
                var difference = selectCorners[2].y - scrollRectCorners[2].y;
                difference *= scrollScreenRatio;
                content.anchoredPosition -= new Vector2(0, difference + padding.top);
            }
        }
        if (scrollRect.horizontal)
        {
            // The ratio is recomputed from the widget's width for the horizontal axis.
            scrollScreenRatio = w / (selectCorners[2].x - selectCorners[1].x);
            // The widget's left edge is past the mask's left edge, so the content moves right.
            if (selectCorners[0].x < scrollRectCorners[0].x)
            {
                var difference = scrollRectCorners[0].x - selectCorners[0].x;
                difference *= scrollScreenRatio;
                content.anchoredPosition += new Vector2(difference + padding.left, 0);
            }
            else if (selectCorners[1].x < scrollRectCorners[1].x)
            {
                var difference = scrollRectCorners[1].x - selectCorners[1].x;
                difference *= scrollScreenRatio;
                content.anchoredPosition += new Vector2(difference + padding.left, 0);
            }
            else if (selectCorners[2].x > scrollRectCorners[2].x)
            {
                // The widget's right edge is past the mask's right edge, so the content moves
                // left.
                var difference = selectCorners[2].x - scrollRectCorners[2].x;
                difference *= scrollScreenRatio;
                content.anchoredPosition -= new Vector2(difference + padding.right, 0);
            }
            else if (selectCorners[3].x > scrollRectCorners[3].x)
            {
                var difference = selectCorners[3].x - scrollRectCorners[3].x;
                difference *= scrollScreenRatio;
                content.anchoredPosition -= new Vector2(difference + padding.right, 0);
            }
        }
    }
}
