// Stand-in for the Unity player: what a person sees, read from the scene (visible NGUI widgets, meshes).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using TelnoFen.MagicCraft.Content;
using UnityEngine;

namespace PlayerStandIn
{
    /// <summary>
    /// Only objects active in the hierarchy whose widget isVisible count; a control without a
    /// widget of its own is visible when a widget under it is, or its parent is. A window is an
    /// object with a UIPanel or a *Hierarchy view (a prefab's root); it is listed when something
    /// in it shows. A slot view is named by its slot (p0, b3, s1, c4, r for a craft result), a
    /// recipe library cell by its column and row (0,1).
    /// </summary>
    public static class ScreenReader
    {
        static readonly Regex codes_ = new Regex(@"\[(?:[0-9a-fA-F]{6}(?:[0-9a-fA-F]{2})?|-|/?[bisu]|/?sub|/?sup|/?url(?:=[^\]]*)?)\]");

        /// <summary>The text as shown: NGUI's colour and style codes dropped, trimmed.</summary>
        public static string Plain(string text)
        {
            return codes_.Replace(text ?? "", "").Trim();
        }

        public static IEnumerable<T> All<T>() where T : Component
        {
            return Host.Roots.SelectMany(root => root.GetComponentsInChildren<T>());
        }

        public static bool Visible(GameObject go)
        {
            if (go == null || !go.activeInHierarchy)
                return false;
            UIWidget widget = go.GetComponent<UIWidget>();
            return widget != null ? widget.isVisible : go.GetComponentsInChildren<UIWidget>().Any(w => w.isVisible) || go.transform.parent != null && Visible(go.transform.parent.gameObject);
        }

        /// <summary>
        /// The texts of the visible labels on and under a control, and of the labels it owns beside
        /// it (Owner).
        /// </summary>
        public static string[] Texts(GameObject go, bool besideOnly = false)
        {
            IEnumerable<UILabel> beside = go.transform.parent == null ? Enumerable.Empty<UILabel>() :
                go.transform.parent.Cast<Transform>().Select(t => t.GetComponent<UILabel>()).Where(l => l != null && Owner(l) == go);
            IEnumerable<UILabel> labels = besideOnly ? beside : go.GetComponentsInChildren<UILabel>().Concat(beside);
            return labels.Where(l => l.isVisible).Select(l => Plain(l.text)).Where(t => t.Length > 0).ToArray();
        }

        static bool IsControl(GameObject go)
        {
            return go.GetComponents<Component>().Any(c => IsClickable(c) || c is UIInput);
        }

        /// <summary>A button, event trigger, toggle, slot view or recipe library cell.</summary>
        static bool IsClickable(Component c)
        {
            return c is UIButton || c is UIEventTrigger || c is UIToggle || c is InventoryUISlot || c is RecipeLibraryUISlot;
        }

        /// <summary>
        /// The control a label outside every control belongs to: in a row of a list (a child of a
        /// grid or table) with one control, that control; else the sibling control whose name
        /// shares the longest start with the label's (3 letters at least), as the prefabs' wiring
        /// puts a view's okButtonMessage or playButtonLabel beside its okButton or playButton.
        /// </summary>
        static GameObject Owner(UILabel label)
        {
            Transform parent = label.transform.parent;
            if (parent == null || InControl(label.gameObject))
                return null;
            if (parent.parent != null && (parent.parent.GetComponent<UIGrid>() != null || parent.parent.GetComponent<UITable>() != null))
            {
                GameObject[] controls = parent.Cast<Transform>().Select(t => t.gameObject).Where(IsControl).ToArray();
                if (controls.Length == 1)
                    return controls[0];
            }
            GameObject owner = null;
            int best = 2;
            foreach (Transform sibling in parent)
            {
                int n = 0;
                while (n < label.name.Length && n < sibling.name.Length && label.name[n] == sibling.name[n])
                    n++;
                if (n > best && sibling != label.transform && IsControl(sibling.gameObject))
                {
                    owner = sibling.gameObject;
                    best = n;
                }
            }
            return owner;
        }

        public static bool ShowsLabel(string text)
        {
            return All<UILabel>().Any(l => l.isVisible && Plain(l.text).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        static IEnumerable<Component> Clickables()
        {
            return All<Component>().Where(c => IsClickable(c) && Visible(c.gameObject));
        }

        static bool Enabled(Component c)
        {
            UIButton button = c as UIButton;
            return button != null ? button.isEnabled : ((Behaviour)c).enabled;
        }

        /// <summary>
        /// The visible button, event trigger or toggle whose label shows the text (the whole text,
        /// else a part of it, else the object's name, ignoring case); an enabled one first.
        /// </summary>
        public static Component FindClickable(string text, out bool disabled)
        {
            Component[] all = Clickables().ToArray();
            string[][] texts = all.Select(c => Texts(c.gameObject)).ToArray();
            Func<int, bool>[] tiers =
            {
                i => texts[i].Any(t => string.Equals(t, text, StringComparison.OrdinalIgnoreCase)),
                i => texts[i].Any(t => t.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0),
                i => string.Equals(Name(all[i].gameObject), text, StringComparison.OrdinalIgnoreCase),
            };
            foreach (Func<int, bool> tier in tiers)
            {
                Component[] found = Enumerable.Range(0, all.Length).Where(tier).Select(i => all[i]).ToArray();
                if (found.Length > 0)
                {
                    Component pick = found.FirstOrDefault(Enabled) ?? found[0];
                    disabled = !Enabled(pick);
                    return pick;
                }
            }
            disabled = false;
            return null;
        }

        /// <summary>The visible slot view of that name (ignoring case).</summary>
        public static InventoryUISlot FindSlot(string name)
        {
            return All<InventoryUISlot>().FirstOrDefault(s => Visible(s.gameObject) && string.Equals(Name(s.gameObject), name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// A visible input by its object's name, by the name of a field that holds it, by the
        /// prompt its own label shows, or by the label beside it (ignoring case and a closing colon).
        /// </summary>
        public static UIInput FindInput(string name)
        {
            UIInput[] inputs = All<UIInput>().Where(i => Visible(i.gameObject)).ToArray();
            Func<string, bool> same = s => string.Equals(Plain(s).TrimEnd(':').Trim(), name, StringComparison.OrdinalIgnoreCase);
            UIInput input = inputs.FirstOrDefault(i => same(Name(i.gameObject)));
            if (input != null)
                return input;
            foreach (MonoBehaviour behaviour in All<MonoBehaviour>())
            {
                foreach (FieldInfo field in behaviour.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (typeof(Component).IsAssignableFrom(field.FieldType) && same(field.Name))
                    {
                        Component value = field.GetValue(behaviour) as Component;
                        input = value != null ? inputs.FirstOrDefault(i => i.gameObject == value.gameObject) : null;
                        if (input != null)
                            return input;
                    }
                }
            }
            input = inputs.FirstOrDefault(i => (i.label != null && same(i.label.text)) || Texts(i.gameObject, true).Any(same));
            if (input != null)
                return input;
            foreach (UILabel label in All<UILabel>().Where(l => l.isVisible && same(l.text) && !InControl(l.gameObject)))
            {
                for (Transform t = label.transform.parent; t != null; t = t.parent)
                {
                    input = t.GetComponentsInChildren<UIInput>().FirstOrDefault(inputs.Contains);
                    if (input != null)
                        return input;
                }
            }
            return null;
        }

        /// <summary>The visible windows, labels, buttons ([disabled] marked), inputs and toggles, indented by window.</summary>
        public static string Screen()
        {
            var lines = new List<string>();
            foreach (GameObject root in Host.Roots)
                Walk(root, 0, lines);
            return lines.Count > 0 ? string.Join("\n", lines) : "(nothing shown)";
        }

        static void Walk(GameObject go, int indent, List<string> lines)
        {
            if (!go.activeInHierarchy)
                return;
            string pad = new string(' ', indent * 2);
            string control = Control(go);
            if (control != null)
            {
                if (Visible(go))
                    lines.Add(pad + control);
                return;
            }
            MonoBehaviour view = go.GetComponents<MonoBehaviour>().FirstOrDefault(b => b.GetType().Name.EndsWith("Hierarchy", StringComparison.Ordinal));
            bool window = view != null || go.GetComponent<UIPanel>() != null;
            int inner = window ? indent + 1 : indent;
            var content = new List<string>();
            UILabel label = go.GetComponent<UILabel>();
            if (label != null && label.isVisible && Plain(label.text).Length > 0 && !Visible(Owner(label)))
                content.Add(new string(' ', inner * 2) + "label \"" + Plain(label.text) + "\"");
            foreach (Transform child in go.transform)
                Walk(child.gameObject, inner, content);
            if (window && content.Count > 0)
                lines.Add(pad + "window " + Name(go) + (view != null ? " (" + view.GetType().Name + ")" : ""));
            lines.AddRange(content);
        }

        static bool InControl(GameObject go)
        {
            for (Transform t = go.transform; t != null; t = t.parent)
                if (IsControl(t.gameObject))
                    return true;
            return false;
        }

        /// <summary>The object's line on the screen if it is an input, toggle or button, else null.</summary>
        static string Control(GameObject go)
        {
            UIInput input = go.GetComponent<UIInput>();
            if (input != null)
                return "input " + Name(go) + string.Concat(Texts(go, true).Select(t => " \"" + t + "\"")) + ": \"" + input.value + "\"" + (input.enabled ? "" : " [disabled]");
            Component clickable = go.GetComponents<Component>().FirstOrDefault(IsClickable);
            if (clickable == null)
                return null;
            InventoryUISlot slot = clickable as InventoryUISlot;
            RecipeLibraryUISlot cell = clickable as RecipeLibraryUISlot;
            if (slot != null || cell != null)
            {
                ArtikulsEntries artikul;
                string title = slot != null ? slot.itemName : ContentMap.Artikuls.TryGetValue(cell.artikulId, out artikul) ? artikul.title : "";
                bool holds = slot != null ? slot.icon.enabled : cell.icon.enabled;
                return ("slot " + Name(go) + (holds ? " \"" + title + "\" " + Plain((slot != null ? slot.label : cell.label).text) : " empty")).TrimEnd();
            }
            string[] texts = Texts(go);
            string shown = texts.Length > 0 ? "\"" + string.Join("\" \"", texts) + "\"" : Name(go);
            UIToggle toggle = clickable as UIToggle;
            if (toggle != null)
                return "toggle " + shown + ": " + (toggle.value ? "on" : "off") + (toggle.enabled ? "" : " [disabled]");
            return "button " + shown + (Enabled(clickable) ? "" : " [disabled]");
        }

        static string Name(GameObject go)
        {
            InventoryUISlot slot = go.GetComponent<InventoryUISlot>();
            if (slot != null && slot.ObservedItem != null)
                return slot.ObservedItem.name;
            RecipeLibraryUISlot cell = go.GetComponent<RecipeLibraryUISlot>();
            if (cell != null)
                return cell.x + "," + cell.y;
            return go.name.EndsWith("(Clone)", StringComparison.Ordinal) ? go.name.Substring(0, go.name.Length - 7) : go.name;
        }

        static string Path(Transform t)
        {
            return t.parent == null ? Name(t.gameObject) : Path(t.parent) + "/" + Name(t.gameObject);
        }

        /// <summary>The active objects with a mesh: name, vertex count, world position; then the totals.</summary>
        public static string Scene()
        {
            var lines = new List<string>();
            int vertices = 0;
            foreach (MeshFilter filter in All<MeshFilter>())
            {
                Mesh mesh = filter.sharedMesh;
                if (mesh == null || mesh.vertexCount == 0)
                    continue;
                Vector3 p = filter.transform.position;
                vertices += mesh.vertexCount;
                lines.Add(string.Format(CultureInfo.InvariantCulture, "{0}: {1} vertices at ({2:0.##}, {3:0.##}, {4:0.##})", Path(filter.transform), mesh.vertexCount, p.x, p.y, p.z));
            }
            lines.Add(lines.Count + " objects with meshes, " + vertices + " vertices");
            return string.Join("\n", lines);
        }
    }
}
