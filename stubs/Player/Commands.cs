// Does the Unity host's part: the typed commands (input, UI pointer events, frames) of the Player.
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace VoxelPlayer
{
    public partial class PlayerRunner
    {
        private GameObject pressedObject;
        private bool dragging;

        // Runs one command line; returns false on quit.
        public bool Execute(string line)
        {
            line = (line ?? "").Trim();
            if (line.Length == 0 || line.StartsWith("#"))
            {
                return true;
            }
            output.WriteLine("> " + line);
            string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            string command = words[0].ToLowerInvariant();
            string rest = line.Substring(words[0].Length).Trim();
            int lastSpace = rest.LastIndexOf(' ');
            string head = lastSpace > 0 ? rest.Substring(0, lastSpace).Trim() : rest;
            string tail = lastSpace > 0 ? rest.Substring(lastSpace + 1) : "";
            try
            {
                switch (command)
                {
                    case "quit":
                        return false;
                    case "wait":
                        Wait(parse(rest));
                        break;
                    case "click":
                        click(rest);
                        break;
                    case "press":
                        press(rest);
                        break;
                    case "release":
                        release();
                        break;
                    case "hold":
                        if (press(head))
                        {
                            Wait(parse(tail));
                            release();
                        }
                        break;
                    case "down":
                        string[] parts = rest.Split(new char[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
                        down(new Vector2(number(parts, 0), number(parts, 1)), parts.Length > 2 ? parts[2].Trim() : null);
                        break;
                    case "move":
                        move(new Vector2(number(words, 1), number(words, 2)));
                        break;
                    case "up":
                        up();
                        break;
                    case "key":
                        EngineHost.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), rest, true));
                        step();
                        break;
                    case "slide":
                        withComponent<Slider>(head, slider => slider.value = parse(tail));
                        break;
                    case "select":
                        withComponent<Dropdown>(head, dropdown =>
                        {
                            dropdown.Show();
                            dropdown.value = (int)parse(tail);
                            dropdown.Hide();
                        });
                        break;
                    case "scroll":
                        withComponent<ScrollRect>(head, scrollRect => scrollRect.verticalNormalizedPosition = parse(tail));
                        break;
                    case "pause":
                        EngineHost.SendApplicationPause(true);
                        break;
                    case "resume":
                        EngineHost.SendApplicationPause(false);
                        break;
                    case "ls":
                        output.Write(Ls(rest.Length > 0 ? rest : null));
                        break;
                    default:
                        output.WriteLine("error: unknown command " + command);
                        break;
                }
            }
            catch (Exception exception)
            {
                output.WriteLine("error: " + command + ": " + exception.GetType().Name + ": " + exception.Message);
            }
            output.Flush();
            return true;
        }

        private static string argument(string[] words, int index)
        {
            if (index >= words.Length)
            {
                throw new ArgumentException("missing argument " + index);
            }
            return words[index];
        }

        private static float number(string[] words, int index)
        {
            return parse(argument(words, index));
        }

        private static float parse(string text)
        {
            return float.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        private void step()
        {
            Wait(FrameTime);
        }

        private GameObject findActive(string path)
        {
            GameObject gameObject = Find(path);
            if (gameObject == null)
            {
                output.WriteLine("error: no object at " + path);
                return null;
            }
            if (!gameObject.activeInHierarchy)
            {
                output.WriteLine("error: " + path + " is not active");
                return null;
            }
            return gameObject;
        }

        private void withComponent<T>(string path, Action<T> action) where T : Component
        {
            GameObject gameObject = findActive(path);
            if (gameObject == null)
            {
                return;
            }
            T component = gameObject.GetComponent<T>();
            if (component == null)
            {
                output.WriteLine("error: " + path + " has no " + typeof(T).Name);
                return;
            }
            action(component);
            step();
        }

        private static Vector2 screenPosition(GameObject gameObject)
        {
            Vector3 position = gameObject.transform.position;
            return new Vector2(position.x, position.y);
        }

        /// <summary>
        /// Unity's input module also fills the raycast results, delta, click count and pointerDrag.
        /// This data sets only position, press position, the left button and pointerPress, so any
        /// handler that reads delta during a drag sees zero.
        /// </summary>
        private static PointerEventData pointerData(GameObject gameObject, Vector2 position)
        {
            PointerEventData data = new PointerEventData(EventSystem.current);
            data.position = position;
            data.pressPosition = position;
            data.button = PointerEventData.InputButton.Left;
            data.pointerPress = gameObject;
            return data;
        }

        /// <summary>
        /// Unity's input module picks the pressed object by raycasting under the pointer. Here the
        /// object is the one named by path and no raycast is made, so an object covered by another
        /// UI element still gets the press.
        /// </summary>
        private void pointerDown(GameObject gameObject, Vector2 position)
        {
            EngineHost.PointerOverUI = gameObject;
            pressedObject = gameObject;
            dragging = false;
            ExecuteEvents.ExecuteHierarchy(gameObject, pointerData(gameObject, position), ExecuteEvents.pointerDownHandler);
        }

        // Pointer up on the pressed object, then a click if it is still active.
        private void pointerUp(Vector2 position)
        {
            GameObject gameObject = pressedObject;
            pressedObject = null;
            if (gameObject != null)
            {
                PointerEventData data = pointerData(gameObject, position);
                if (dragging)
                {
                    ExecuteEvents.ExecuteHierarchy(gameObject, data, ExecuteEvents.endDragHandler);
                }
                ExecuteEvents.ExecuteHierarchy(gameObject, data, ExecuteEvents.pointerUpHandler);
                // Unity sends a click only when the pointer is released over the same object it
                // pressed. Here the click goes to the pressed object whenever that object is still
                // active, wherever the pointer ends up.
                if (gameObject != null && gameObject.activeInHierarchy)
                {
                    ExecuteEvents.ExecuteHierarchy(gameObject, data, ExecuteEvents.pointerClickHandler);
                }
            }
            dragging = false;
            EngineHost.PointerOverUI = null;
        }

        private void click(string path)
        {
            GameObject gameObject = findActive(path);
            if (gameObject == null)
            {
                return;
            }
            Vector2 position = screenPosition(gameObject);
            pointerDown(gameObject, position);
            pointerUp(position);
            step();
        }

        // Pointer down on a UI object with the mouse held at its centre, so long-press code sees the button held.
        private bool press(string path)
        {
            GameObject gameObject = findActive(path);
            if (gameObject == null)
            {
                return false;
            }
            Vector2 position = screenPosition(gameObject);
            EngineHost.PointerOverUI = gameObject;
            EngineHost.MouseDown(position);
            step();
            pointerDown(gameObject, position);
            return true;
        }

        private void release()
        {
            if (pressedObject == null)
            {
                output.WriteLine("error: nothing is pressed");
            }
            up();
        }

        private void down(Vector2 position, string path)
        {
            GameObject gameObject = null;
            if (path != null)
            {
                gameObject = findActive(path);
                if (gameObject == null)
                {
                    return;
                }
                EngineHost.PointerOverUI = gameObject;
            }
            EngineHost.MouseDown(position);
            step();
            if (gameObject != null)
            {
                pointerDown(gameObject, position);
            }
        }

        private void move(Vector2 position)
        {
            EngineHost.MouseMove(position);
            step();
            if (pressedObject != null && pressedObject.activeInHierarchy)
            {
                PointerEventData data = pointerData(pressedObject, position);
                // Unity starts a drag only after the pointer has moved past the event system's
                // drag threshold. Here the first move while an object is pressed starts the drag,
                // even a move of zero distance.
                if (!dragging)
                {
                    dragging = true;
                    ExecuteEvents.ExecuteHierarchy(pressedObject, data, ExecuteEvents.beginDragHandler);
                }
                ExecuteEvents.ExecuteHierarchy(pressedObject, data, ExecuteEvents.dragHandler);
            }
        }

        private void up()
        {
            EngineHost.MouseUp();
            step();
            if (pressedObject != null)
            {
                pointerUp(Input.mousePosition);
            }
            EngineHost.PointerOverUI = null;
        }
    }
}
