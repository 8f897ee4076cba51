/*
 * Dispatches mouse button and scroll events to registered receivers in priority order. A coroutine
 * started in Awake waits for a press while the pointer is not over a UI element. For that one
 * button it then reports DOWN, HELD each frame and UP before looking for another press. Update
 * offers the scroll wheel value every frame, including 0, and dispatch stops at the first receiver
 * returning true. Only the first instance becomes the singleton.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;

/// <summary>
/// Input priority, each higher number will receieve inputs first, if they return true, it stops input passing further.
/// IE if BillboardInterface returns true for a mouseAction, MeasuringTools don't recieve anything.
/// </summary>
public class InputManager : MonoBehaviour
{
    public EventSystem eventSystem;

    /// <summary>
    /// SortedList enumerates keys in ascending order, so lower values are offered each event first.
    /// </summary>
    public enum InputOrder
    {
        Globe = 10,
        MeasuringTool = 11,
        BubbleCamManager = 12,
        BillboardIcons = 13,
        MouseOvers = 14,
        CameraManager= 15,
    }

    /// <summary>
    /// Singleton instance
    /// </summary>
    protected static InputManager instance = null;
    public InputManager() { }
    public static InputManager Instance
    {
        get { return instance; }
    }

    public float doubleClickSecs = 0.5f;
    protected float mbClickTime;

    // List of objects that want mouse input
    protected SortedList<InputOrder, MouseInputReceiver> mouseInputReceivers = new SortedList<InputOrder, MouseInputReceiver>();

    public void Clear()
    {
        mouseInputReceivers.Clear();
    }

    public bool mouseFree()
    {
        return !eventSystem.IsPointerOverGameObject();
    }

    public bool MouseOverGUI
    {
        get;
        set;
    }

    public bool CheckMouseInGUIRect(Rect rect)
    {
        // GUI rects count y from the top and mouse positions from the bottom: with screen height
        // 1000, a rect at y 100 of height 50 becomes y 850.
        rect.y = Screen.height - rect.y - rect.height;
        bool result = rect.Contains(Input.mousePosition);
        // The OR lets this method set MouseOverGUI but never clear it.
        MouseOverGUI |= result;
        return result;
    }

    /// <summary>
    /// Each priority holds one receiver; a second at the same priority throws.
    /// </summary>
    public void SubscribeToMouseActions(InputOrder priority, MouseInputReceiver mir)
    {
        if (!mouseInputReceivers.ContainsKey(priority))
            mouseInputReceivers.Add(priority, mir);
        else
            throw new Exception("MouseInputReceiver priority alreay exists");
    }

    void Awake()
    {
        // A later component destroys itself so instance keeps the first.
        if (instance)
        {
            Destroy(this);
            return;
        }
        else
            instance = this;

        StartCoroutine(MouseButtonClickLoop());
    }

    protected virtual IEnumerator MouseButtonClickLoop()
    {
        while (true)
        {
            if (!mouseFree())
            {
                yield return null;
                continue;
            }

            if (Input.GetMouseButtonDown(0))
            {
                // Waiting on the click coroutine tracks one button at a time; button 0 wins over 1
                // and 2 pressed in the same frame.
                yield return StartCoroutine(IsClickedMB(0));
            }
            else if (Input.GetMouseButtonDown(1))
            {
                yield return StartCoroutine(IsClickedMB(1));
            }
            else if (Input.GetMouseButtonDown(2))
            {
                yield return StartCoroutine(IsClickedMB(2));
            }
            else
                yield return null;
        }
    }

    private void MouseButtonClickCheck()
    {
        // Polls buttons 0, 1 and 2 in order and handles only the first with any down, held or up
        // state this frame.
        if (Input.GetMouseButton(0) || Input.GetMouseButtonDown(0) || Input.GetMouseButtonUp(0)) // Primary    button - left click
        {
            onClickFunction(0);
        }
        else if (Input.GetMouseButton(1) || Input.GetMouseButtonDown(1) || Input.GetMouseButtonUp(1)) // 2ndary   button - right click
        {
            onClickFunction(1);
        }
        else if (Input.GetMouseButton(2) || Input.GetMouseButtonDown(2) || Input.GetMouseButtonUp(2)) // Tertiary  button - Center/wheel click
        {
            onClickFunction(2);
        }
    }

    private void onClickFunction(int mb)
    {
        if (Input.GetMouseButtonDown(mb))
        {
            Debug.Log("Mouse Down");
            MouseButton(mb, MouseButtonAction.DOWN);
        }
        else if (Input.GetMouseButtonUp(mb))
        {
            Debug.Log("Mouse Up");
            MouseButton(mb, MouseButtonAction.UP);
        }
        else if (Input.GetMouseButton(mb))
        {
            Debug.Log("Mouse Held " + mb);
            MouseButton(mb, MouseButtonAction.HELD);
        }
    }

    protected virtual IEnumerator IsClickedMB(int mb)
    {
        mbClickTime = doubleClickSecs;
        bool upDone = false;

        // DOWN is sent on the press frame, then HELD every frame the button stays down, then UP
        // after release.
        MouseButton(mb, MouseButtonAction.DOWN);
        while (Input.GetMouseButton(mb))
        {
            if (Input.GetMouseButtonUp(mb))
            {
                MouseButton(mb, MouseButtonAction.UP);
                yield break;
            }

            MouseButton(mb, MouseButtonAction.HELD);

            yield return null;
        }
        if (!upDone)
        {
            MouseButton(mb, MouseButtonAction.UP);
        }
    }

    public void MouseButton(int mb, MouseButtonAction action)
    {
        foreach (KeyValuePair<InputOrder, MouseInputReceiver> pair in mouseInputReceivers)
        {
            if (pair.Value.ReceiveMouseButton(mb, action))
                return;
        }
    }

    void Update()
    {
        // Scroll is sent every frame, so receivers see 0 when the wheel is idle.
        var scrollValue = Input.GetAxis("Mouse ScrollWheel");
        foreach (KeyValuePair<InputOrder, MouseInputReceiver> pair in mouseInputReceivers)
        {
            if (pair.Value.ReceiveMouseScroll(scrollValue))
                break;
        }
    }
}
