// Stands in for the screen and touch of a Unity player: the console verbs tap, type, down, up, call and show (Host.ControlCommand).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;

namespace UnityEngine.UI
{
    internal static class ControlConsole
    {
#pragma warning disable CA2255 // the stand-in's own start: set the console hook when the engine assembly loads
        [ModuleInitializer]
        internal static void Install()
        {
            Host.ControlCommand = Run;
            IMGUIState.Install();
            // The serialized-field fill and RequireComponent need a plain type for the abstract UI ones.
            Host.RegisterConcreteType(typeof(TMP_Text), typeof(TextMeshProUGUI));
            Host.RegisterConcreteType(typeof(Graphic), typeof(Image));
            Host.RegisterConcreteType(typeof(MaskableGraphic), typeof(Image));
            Host.RegisterConcreteType(typeof(Selectable), typeof(Button));
            Host.RegisterConcreteType(typeof(LayoutGroup), typeof(VerticalLayoutGroup));
            Host.RegisterConcreteType(typeof(HorizontalOrVerticalLayoutGroup), typeof(VerticalLayoutGroup));
            Host.RegisterConcreteType(typeof(BaseRaycaster), typeof(GraphicRaycaster));
            Host.RegisterConcreteType(typeof(BaseInputModule), typeof(StandaloneInputModule));
            Host.RegisterConcreteType(typeof(TMP_Asset), typeof(TMP_FontAsset));
        }
#pragma warning restore CA2255

        /// <summary>Presses made by `down` and not yet released by `up`, by the object pressed.</summary>
        static readonly Dictionary<GameObject, PointerEventData> s_Presses = new Dictionary<GameObject, PointerEventData>();

        static string Run(string verb, string rest)
        {
            switch (verb)
            {
                case "tap": return Tap(rest);
                case "type": return Type(rest);
                case "down": return Down(rest);
                case "up": return Up(rest);
                case "call": return Call(rest);
                case "show": return Show();
                default: return "unknown command: " + verb;
            }
        }

        // ---------------- finding objects ----------------

        /// <summary>Live scene objects in hierarchy order (roots in creation order, then depth first).</summary>
        static List<GameObject> AllObjects()
        {
            var transforms = Object.FindObjectsByType<Transform>(FindObjectsInactive.Include, FindObjectsSortMode.InstanceID);
            var result = new List<GameObject>();
            foreach (var t in transforms)
                if (t.parent == null) AddSubtree(t, result);
            return result;
        }

        static void AddSubtree(Transform t, List<GameObject> into)
        {
            into.Add(t.gameObject);
            for (int i = 0; i < t.childCount; i++) AddSubtree(t.GetChild(i), into);
        }

        static string PathOf(GameObject go)
        {
            var parts = new List<string>();
            for (Transform t = go.transform; t != null; t = t.parent) parts.Add(t.name);
            parts.Reverse();
            return string.Join("/", parts);
        }

        static bool PathMatches(string path, string name, StringComparison comparison) =>
            string.Equals(path, name, comparison) || path.EndsWith("/" + name, comparison);

        static bool Interactable(GameObject go)
        {
            if (!CanvasGroups.AllowRaycasts(go)) return false;
            var selectable = go.GetComponent<Selectable>();
            return selectable == null || selectable.IsInteractable();
        }

        /// <summary>When the object (or the UI inside it) was last enabled; later is larger.</summary>
        static long Stamp(GameObject go)
        {
            long stamp = 0;
            foreach (var b in go.GetComponentsInChildren<UIBehaviour>(true)) stamp = Math.Max(stamp, b.enabledStamp);
            return stamp;
        }

        /// <summary>The object of that name or path suffix: active and interactable ones first, then the most recently enabled; null if none.</summary>
        static GameObject Find(string name, Func<GameObject, bool> accept = null)
        {
            name = name.Trim().Trim('/');
            if (name.Length == 0) return null;
            var all = AllObjects();
            foreach (var comparison in new[] { StringComparison.Ordinal, StringComparison.OrdinalIgnoreCase })
            {
                GameObject best = null;
                (bool, bool, long, int) bestKey = default;
                for (int i = 0; i < all.Count; i++)
                {
                    GameObject go = all[i];
                    if (!PathMatches(PathOf(go), name, comparison)) continue;
                    if (accept != null && !accept(go)) continue;
                    bool active = go.activeInHierarchy;
                    var key = (active, active && Interactable(go), Stamp(go), i);
                    if (best == null || key.CompareTo(bestKey) > 0)
                    {
                        best = go;
                        bestKey = key;
                    }
                }
                if (best != null) return best;
            }
            return null;
        }

        /// <summary>Splits "NAME TEXT" where NAME may hold spaces or be quoted: the longest leading words naming an accepted object.</summary>
        static GameObject FindLeading(string rest, Func<GameObject, bool> accept, out string remainder)
        {
            remainder = "";
            rest = rest.TrimStart();
            if (rest.StartsWith("\""))
            {
                int close = rest.IndexOf('"', 1);
                if (close > 0)
                {
                    remainder = rest.Substring(close + 1).StartsWith(" ") ? rest.Substring(close + 2) : rest.Substring(close + 1);
                    return Find(rest.Substring(1, close - 1), accept);
                }
            }
            var spaces = new List<int>();
            for (int i = 0; i < rest.Length; i++) if (rest[i] == ' ') spaces.Add(i);
            spaces.Add(rest.Length);
            for (int k = spaces.Count - 1; k >= 0; k--)
            {
                var go = Find(rest.Substring(0, spaces[k]), accept);
                if (go == null) continue;
                remainder = spaces[k] < rest.Length ? rest.Substring(spaces[k] + 1) : "";
                return go;
            }
            return null;
        }

        static string Unquote(string s)
        {
            s = s.Trim();
            return s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"' ? s.Substring(1, s.Length - 2) : s;
        }

        // ---------------- pointer events ----------------

        static Vector2 ScreenPointOf(GameObject go)
        {
            if (go.transform is RectTransform rt)
            {
                Vector3 world = rt.TransformPoint(rt.rect.center);
                Canvas canvas = go.GetComponentInParent<Canvas>();
                Camera cam = canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay ? canvas.worldCamera : null;
                return RectTransformUtility.WorldToScreenPoint(cam, world);
            }
            Camera main = Camera.main;
            return main != null ? RectTransformUtility.WorldToScreenPoint(main, go.transform.position) : Vector2.zero;
        }

        static int s_NextPointerId;

        static PointerEventData NewPointer(GameObject target)
        {
            Vector2 position = ScreenPointOf(target);
            Host.PointerPosition = position;
            Canvas canvas = target.GetComponentInParent<Canvas>();
            BaseRaycaster module = canvas != null ? canvas.GetComponent<BaseRaycaster>() : null;
            var hit = new RaycastResult { gameObject = target, module = module, screenPosition = position, worldPosition = target.transform.position };
            // Each pointer gets its own id, counting 0 to 9 and then repeating, and its own event
            // object. Unity's input module instead keeps one id and one event per mouse button or
            // finger, reused from press to press.
            return new PointerEventData(EventSystem.current)
            {
                pointerId = s_NextPointerId++ % 10,
                position = position,
                pressPosition = position,
                button = PointerEventData.InputButton.Left,
                pointerCurrentRaycast = hit,
                pointerPressRaycast = hit,
            };
        }

        static void EnterChain(GameObject target, PointerEventData ev)
        {
            ev.pointerEnter = target;
            for (Transform t = target.transform; t != null; t = t.parent)
                ExecuteEvents.Execute(t.gameObject, ev, ExecuteEvents.pointerEnterHandler);
        }

        static void ExitChain(GameObject target, PointerEventData ev)
        {
            if (target == null) return;
            for (Transform t = target.transform; t != null; t = t.parent)
                ExecuteEvents.Execute(t.gameObject, ev, ExecuteEvents.pointerExitHandler);
            ev.pointerEnter = null;
        }

        /// <summary>A press as the input module makes it: selection moves away unless the pressed object is the selected one, pointer down goes to the first object up the hierarchy that takes it.</summary>
        static void Press(GameObject target, PointerEventData ev)
        {
            // Enter goes to every object from the target up to the root, even ones already
            // entered. `ev.hovered` is never filled. Unity's module sends enter only to objects
            // the pointer was not already over, and lists them in `hovered`.
            EnterChain(target, ev);
            ev.eligibleForClick = true;
            // The click count is always one. Unity counts presses repeated within a short time as
            // a double or triple click.
            ev.clickCount = 1;
            EventSystem system = EventSystem.current;
            GameObject selectHandler = ExecuteEvents.GetEventHandler<ISelectHandler>(target);
            if (system != null && selectHandler != system.currentSelectedGameObject) system.SetSelectedGameObject(null, ev);
            GameObject pressed = ExecuteEvents.ExecuteHierarchy(target, ev, ExecuteEvents.pointerDownHandler);
            if (pressed == null) pressed = ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
            ev.pointerPress = pressed;
        }

        /// <summary>A release: pointer up to the pressed object, a click when it is also the click handler of the object under the pointer, then pointer exit.</summary>
        static void Release(GameObject target, PointerEventData ev)
        {
            ExecuteEvents.Execute(ev.pointerPress, ev, ExecuteEvents.pointerUpHandler);
            GameObject clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
            // Only a release on the pressed object's own click handler gives a click. A release
            // elsewhere sends no drop and no end-drag, where Unity sends drop to the object under
            // the pointer and end-drag to a dragged one.
            if (ev.pointerPress != null && ev.pointerPress == clickHandler && ev.eligibleForClick)
                ExecuteEvents.Execute(ev.pointerPress, ev, ExecuteEvents.pointerClickHandler);
            ev.eligibleForClick = false;
            ev.pointerPress = null;
            ExitChain(target, ev);
        }

        static string NotReachable(GameObject go, string verb)
        {
            if (!go.activeInHierarchy) return $"{verb}: {PathOf(go)} is not active";
            if (!CanvasGroups.AllowRaycasts(go)) return $"{verb}: {PathOf(go)} does not receive input (a CanvasGroup above it blocks no raycasts)";
            return null;
        }

        // ---------------- verbs ----------------

        static string Tap(string rest)
        {
            string name = Unquote(rest);
            if (name.Length == 0) return "tap: expected 'tap NAME'";
            GameObject go = Find(name);
            if (go == null)
            {
                if (IMGUIState.QueueTap(name)) return $"tap: IMGUI control \"{name}\" (answers on the next frame)";
                return $"tap: no object or IMGUI control named '{name}'";
            }
            string blocked = NotReachable(go, "tap");
            if (blocked != null) return blocked;
            var ev = NewPointer(go);
            Press(go, ev);
            GameObject pressed = ev.pointerPress;
            GameObject handler = pressed != null ? pressed : go;
            var selectable = handler.GetComponent<Selectable>();
            // Read before the release: a click handler may turn its own button off.
            bool ignored = selectable != null && !selectable.IsInteractable();
            Release(go, ev);
            var sb = new StringBuilder("tapped " + PathOf(go));
            if (ignored) sb.Append(" (" + selectable.GetType().Name + " not interactable: ignored)");
            else if (handler.GetComponent<Toggle>() is Toggle toggle) sb.Append(" (Toggle isOn=" + Bool(toggle.isOn) + ")");
            else if (handler.GetComponent<TMP_Dropdown>() is TMP_Dropdown dropdown)
            {
                sb.Append(" (TMP_Dropdown options:");
                for (int i = 0; i < dropdown.options.Count; i++) sb.Append($" {i}=\"{dropdown.options[i].text}\"");
                sb.Append("; pick one with 'type NAME OPTION')");
            }
            else if (pressed == null) sb.Append(" (nothing there takes pointer events)");
            return sb.ToString();
        }

        static bool TakesTyping(GameObject go) =>
            go.GetComponent<IConsoleTextInput>() != null || go.GetComponent<TMP_Dropdown>() != null || go.GetComponent<Slider>() != null;

        /// <summary>Types into an input field (then Enter), picks a dropdown option by text or index, or sets a slider's value.</summary>
        static string Type(string rest)
        {
            GameObject go = FindLeading(rest, TakesTyping, out string text);
            if (go == null) return "type: no input field, dropdown or slider named at the start of '" + rest + "'";
            string blocked = NotReachable(go, "type");
            if (blocked != null) return blocked;
            string path = PathOf(go);
            if (go.GetComponent<IConsoleTextInput>() is IConsoleTextInput input)
            {
                string why = input.TypeText(text);
                return why != null ? $"type: {path} is {why}: ignored" : $"typed into {path}: \"{input.shownText}\"";
            }
            if (go.GetComponent<TMP_Dropdown>() is TMP_Dropdown dropdown)
            {
                if (!dropdown.IsInteractable()) return $"type: {path} is not interactable: ignored";
                int index = dropdown.options.FindIndex(o => string.Equals(o.text, text.Trim(), StringComparison.OrdinalIgnoreCase));
                if (index < 0 && !int.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out index))
                    return $"type: {path} has no option \"{text}\"";
                if (index < 0 || index >= dropdown.options.Count) return $"type: {path} has no option {index}";
                dropdown.Show();
                dropdown.value = index;
                dropdown.Hide();
                return $"picked in {path}: {dropdown.value}=\"{dropdown.options[dropdown.value].text}\"";
            }
            var slider = go.GetComponent<Slider>();
            if (!slider.IsInteractable()) return $"type: {path} is not interactable: ignored";
            if (!float.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out float value)) return $"type: {path} takes a number, not \"{text}\"";
            slider.value = value;
            return $"set {path}: value={Num(slider.value)}";
        }

        static string Down(string rest)
        {
            string name = Unquote(rest);
            GameObject go = Find(name);
            if (go == null) return $"down: no object named '{name}'";
            string blocked = NotReachable(go, "down");
            if (blocked != null) return blocked;
            if (s_Presses.ContainsKey(go)) return $"down: {PathOf(go)} is already pressed";
            var ev = NewPointer(go);
            Press(go, ev);
            s_Presses[go] = ev;
            Host.SetKey("Mouse0", true);
            return $"pressed {PathOf(go)}" + (ev.pointerPress == null ? " (nothing there takes pointer events)" : "");
        }

        static string Up(string rest)
        {
            string name = Unquote(rest);
            GameObject go = Find(name, g => s_Presses.ContainsKey(g));
            go ??= Find(name);
            if (go == null) return $"up: no object named '{name}'";
            if (s_Presses.TryGetValue(go, out var ev))
            {
                s_Presses.Remove(go);
                Host.PointerPosition = ev.position;
                Release(go, ev);
            }
            else
            {
                // A release with no press before it: only pointer up, to whatever takes it.
                ev = NewPointer(go);
                ExecuteEvents.ExecuteHierarchy(go, ev, ExecuteEvents.pointerUpHandler);
            }
            s_Presses.Keys.Where(k => k == null).ToList().ForEach(k => s_Presses.Remove(k));
            if (s_Presses.Count == 0) Host.SetKey("Mouse0", false);
            return $"released {PathOf(go)}";
        }

        // ---------------- call ----------------

        static readonly Dictionary<string, System.Type> s_Types = new Dictionary<string, System.Type>();

        static System.Type FindType(string name)
        {
            if (s_Types.TryGetValue(name, out var cached)) return cached;
            System.Type found = null;
            foreach (var comparison in new[] { StringComparison.Ordinal, StringComparison.OrdinalIgnoreCase })
            {
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    System.Type[] types;
                    try { types = assembly.GetTypes(); }
                    catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                    foreach (var t in types)
                    {
                        if (!typeof(Object).IsAssignableFrom(t) && !(t.IsAbstract && t.IsSealed)) continue;
                        if (string.Equals(t.Name, name, comparison) || string.Equals(t.FullName, name, comparison)) { found = t; break; }
                    }
                    if (found != null) break;
                }
                if (found != null) break;
            }
            s_Types[name] = found;
            return found;
        }

        static List<string> SplitArgs(string s)
        {
            var args = new List<string>();
            var current = new StringBuilder();
            bool quoted = false, any = false;
            foreach (char c in s)
            {
                if (c == '"') { quoted = !quoted; any = true; continue; }
                if (c == ' ' && !quoted)
                {
                    if (any) args.Add(current.ToString());
                    current.Clear();
                    any = false;
                    continue;
                }
                current.Append(c);
                any = true;
            }
            if (any) args.Add(current.ToString());
            return args;
        }

        static bool TryConvert(string arg, System.Type type, out object value)
        {
            value = null;
            var inv = CultureInfo.InvariantCulture;
            if (type == typeof(string)) { value = arg; return true; }
            if (type == typeof(int) && int.TryParse(arg, NumberStyles.Integer, inv, out int i)) { value = i; return true; }
            if (type == typeof(long) && long.TryParse(arg, NumberStyles.Integer, inv, out long l)) { value = l; return true; }
            if (type == typeof(float) && float.TryParse(arg, NumberStyles.Float, inv, out float f)) { value = f; return true; }
            if (type == typeof(double) && double.TryParse(arg, NumberStyles.Float, inv, out double d)) { value = d; return true; }
            if (type == typeof(bool) && bool.TryParse(arg, out bool b)) { value = b; return true; }
            if (type.IsEnum)
            {
                if (Enum.TryParse(type, arg, true, out object e) && Enum.IsDefined(type, e)) { value = e; return true; }
                return false;
            }
            return false;
        }

        /// <summary>Runs a public method of the scene's instance of TYPE (active first), arguments converted to its parameter types.</summary>
        static string Call(string rest)
        {
            var args = SplitArgs(rest);
            if (args.Count == 0) return "call: expected 'call TYPE.METHOD [ARG...]'";
            string target = args[0];
            args.RemoveAt(0);
            int dot = target.LastIndexOf('.');
            if (dot <= 0 || dot == target.Length - 1) return "call: expected TYPE.METHOD, got '" + target + "'";
            string typeName = target.Substring(0, dot), methodName = target.Substring(dot + 1);
            System.Type type = FindType(typeName);
            if (type == null) return $"call: no type named '{typeName}'";
            var methods = type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static)
                .Where(m => m.Name == methodName && !m.IsGenericMethodDefinition).ToList();
            if (methods.Count == 0) return $"call: {type.Name} has no public method '{methodName}'";
            foreach (var method in methods.OrderBy(m => m.GetParameters().Length))
            {
                var pars = method.GetParameters();
                if (args.Count > pars.Length || args.Count < pars.Count(p => !p.IsOptional)) continue;
                var values = new object[pars.Length];
                bool ok = true;
                for (int i = 0; i < pars.Length && ok; i++)
                {
                    if (i >= args.Count) values[i] = pars[i].DefaultValue;
                    else ok = TryConvert(args[i], pars[i].ParameterType, out values[i]);
                }
                if (!ok) continue;
                Object instance = null;
                if (!method.IsStatic)
                {
                    var found = Object.FindObjectsByType(type, FindObjectsInactive.Include, FindObjectsSortMode.InstanceID);
                    instance = found.FirstOrDefault(o => o is Component c && c.gameObject.activeInHierarchy) ?? found.FirstOrDefault();
                    if (instance == null) return $"call: no {type.Name} in the scene";
                }
                object result;
                try
                {
                    result = method.Invoke(method.IsStatic ? null : instance, values);
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException ?? e);
                    return $"call: {type.Name}.{methodName} threw {(e.InnerException ?? e).GetType().Name}: {(e.InnerException ?? e).Message}";
                }
                if (result is IEnumerator routine && instance is MonoBehaviour mb)
                {
                    mb.StartCoroutine(routine);
                    return $"called {type.Name}.{methodName} (coroutine started)";
                }
                return method.ReturnType == typeof(void) ? $"called {type.Name}.{methodName}" : $"called {type.Name}.{methodName}: {Describe(result)}";
            }
            var shapes = methods.Select(m => methodName + "(" + string.Join(", ", m.GetParameters().Select(p => p.ParameterType.Name + " " + p.Name)) + ")");
            return $"call: arguments do not fit {type.Name}.{string.Join(" or ", shapes)}";
        }

        static string Describe(object o) => o switch
        {
            null => "null",
            string s => "\"" + s + "\"",
            float f => Num(f),
            bool b => Bool(b),
            _ => Convert.ToString(o, CultureInfo.InvariantCulture),
        };

        // ---------------- show ----------------

        static string Bool(bool b) => b ? "true" : "false";

        static string Num(float f) => f.ToString("0.###", CultureInfo.InvariantCulture);

        static string Quote(string s) => "\"" + TextMeasure.Visible(s ?? "", true, null).Replace("\r", "").Replace("\n", "\\n") + "\"";

        static string TextOf(Graphic g) => g is TMP_Text t ? t.text : g is Text u ? u.text : null;

        static float GroupAlpha(GameObject go)
        {
            float alpha = 1f;
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                bool stop = false;
                foreach (var group in t.GetComponents<CanvasGroup>())
                {
                    if (!group.enabled) continue;
                    alpha *= group.alpha;
                    if (group.ignoreParentGroups) stop = true;
                }
                if (stop) break;
            }
            return alpha;
        }

        /// <summary>The first shown text at or below a control: its label.</summary>
        static Graphic LabelOf(GameObject go)
        {
            foreach (var g in go.GetComponentsInChildren<Graphic>())
            {
                if (!g.isActiveAndEnabled) continue;
                string text = TextOf(g);
                if (!string.IsNullOrWhiteSpace(text)) return g;
            }
            return null;
        }

        /// <summary>One line per active control and per active object showing text: path, kind, text and state.</summary>
        static string Show()
        {
            var lines = new List<string>();
            var shownByControl = new HashSet<Graphic>();
            var objects = AllObjects().Where(g => g.activeInHierarchy).ToList();
            var controlLines = new Dictionary<GameObject, string>();
            foreach (var go in objects)
            {
                string line = ControlLine(go, shownByControl);
                if (line != null) controlLines[go] = line;
            }
            foreach (var go in objects)
            {
                if (controlLines.TryGetValue(go, out string line))
                {
                    lines.Add(line);
                    continue;
                }
                foreach (var g in go.GetComponents<Graphic>())
                {
                    string text = TextOf(g);
                    if (text == null || !g.isActiveAndEnabled || shownByControl.Contains(g) || string.IsNullOrWhiteSpace(text)) continue;
                    if (GroupAlpha(go) <= 0f) continue;
                    lines.Add($"{PathOf(go)} [{g.GetType().Name}] {Quote(text)}");
                }
            }
            foreach (var shown in IMGUIState.LastPass)
            {
                if (shown.kind == "Box" && string.IsNullOrEmpty(shown.text)) continue;
                lines.Add($"IMGUI [{shown.kind}] {Quote(shown.text)}");
            }
            return lines.Count == 0 ? "(nothing shown)" : string.Join("\n", lines);
        }

        static string ControlLine(GameObject go, HashSet<Graphic> shownByControl)
        {
            var selectable = go.GetComponent<Selectable>();
            if (selectable == null || !selectable.isActiveAndEnabled) return null;
            var state = new List<string>();
            string text = null;
            switch (selectable)
            {
                case TMP_InputField field:
                    text = ((IConsoleTextInput)field).shownText;
                    if (field.assignedTextComponent != null) shownByControl.Add(field.assignedTextComponent);
                    if (field.assignedPlaceholder != null)
                    {
                        shownByControl.Add(field.assignedPlaceholder);
                        string hint = TextOf(field.assignedPlaceholder);
                        if (string.IsNullOrEmpty(field.text) && !string.IsNullOrEmpty(hint)) state.Add("placeholder=" + Quote(hint));
                    }
                    if (field.isFocused) state.Add("focused");
                    if (field.readOnly) state.Add("readOnly");
                    break;
                case InputField legacy:
                    text = legacy.text;
                    if (legacy.textComponent != null) shownByControl.Add(legacy.textComponent);
                    if (legacy.placeholder != null)
                    {
                        shownByControl.Add(legacy.placeholder);
                        string hint = TextOf(legacy.placeholder);
                        if (string.IsNullOrEmpty(legacy.text) && !string.IsNullOrEmpty(hint)) state.Add("placeholder=" + Quote(hint));
                    }
                    if (legacy.isFocused) state.Add("focused");
                    break;
                case TMP_Dropdown dropdown:
                    if (dropdown.assignedCaptionText != null) shownByControl.Add(dropdown.assignedCaptionText);
                    text = dropdown.value >= 0 && dropdown.value < dropdown.options.Count ? dropdown.options[dropdown.value].text : "";
                    state.Add("value=" + dropdown.value);
                    state.Add("options=" + dropdown.options.Count);
                    break;
                case Toggle toggle:
                    text = Label(go, shownByControl);
                    state.Add("isOn=" + Bool(toggle.isOn));
                    break;
                case Slider slider:
                    state.Add($"value={Num(slider.value)} ({Num(slider.minValue)}..{Num(slider.maxValue)})");
                    break;
                case Button _:
                    text = Label(go, shownByControl);
                    break;
                default:
                    return null;
            }
            if (!selectable.IsInteractable()) state.Add("interactable=false");
            if (!CanvasGroups.AllowRaycasts(go)) state.Add("blocksRaycasts=false");
            if (GroupAlpha(go) <= 0f) state.Add("hidden");
            var sb = new StringBuilder($"{PathOf(go)} [{selectable.GetType().Name}]");
            if (text != null) sb.Append(' ').Append(Quote(text));
            if (state.Count > 0) sb.Append(' ').Append(string.Join(" ", state));
            return sb.ToString();
        }

        static string Label(GameObject go, HashSet<Graphic> shownByControl)
        {
            Graphic label = LabelOf(go);
            if (label == null) return null;
            shownByControl.Add(label);
            return TextOf(label);
        }
    }
}
