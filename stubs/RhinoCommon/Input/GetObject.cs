// Stand-in for the CAD host's API (RhinoCommon): picking document objects at the command line.
using System.Collections.Generic;
using System.Linq;
using Rhino.Commands;
using Rhino.DocObjects;

namespace Rhino.Input.Custom
{
    /// <summary>
    /// Picks objects of the active document. Where pre-selection is on and enough selected objects
    /// pass the filter, those are taken without asking. Otherwise one answer line names the
    /// objects, separated by commas: full ids, the short ids the listing shows (#3) or object names
    /// (a name takes every object of that name). An empty answer or Cancel cancels; an unknown word,
    /// an object the filter refuses or a wrong count is refused and asked again.
    /// </summary>
    public class GetObject
    {
        private readonly List<ObjRef> _objects = new List<ObjRef>();
        private string _prompt = "Select objects";
        private bool _preSelect = true;
        private Result _result = Result.Cancel;

        public ObjectType GeometryFilter { get; set; } = ObjectType.AnyObject;

        public bool SubObjectSelect { get; set; } = true;

        public bool GroupSelect { get; set; }

        /// <summary>With true (the default), asking for objects first unselects every object.</summary>
        public bool DeselectAllBeforePostSelect { get; set; } = true;

        public int ObjectCount => _objects.Count;

        public void SetCommandPrompt(string prompt) => _prompt = prompt;

        public void EnablePreSelect(bool enable, bool ignoreUnacceptablePreselectedObjects) => _preSelect = enable;

        /// <summary>Picks exactly one object.</summary>
        public GetResult Get() => GetMultiple(1, 1);

        /// <summary>Picks at least minimumNumber objects and at most maximumNumber (0: no limit).</summary>
        public GetResult GetMultiple(int minimumNumber, int maximumNumber)
        {
            _objects.Clear();
            _result = Pick(System.Math.Max(1, minimumNumber), maximumNumber);
            return _result == Result.Success ? GetResult.Object : GetResult.Cancel;
        }

        public ObjRef Object(int index) => _objects[index];

        public Result CommandResult() => _result;

        private Result Pick(int min, int max)
        {
            var doc = RhinoDoc.ActiveDoc;
            if (doc == null) return Result.Cancel;

            if (_preSelect)
            {
                var selected = doc.Objects.GetSelectedObjects(false, false).Where(o => o.Passes(GeometryFilter)).ToList();
                if (selected.Count >= min && (max <= 0 || selected.Count <= max))
                {
                    RhinoApp.WriteLine($"{_prompt.TrimEnd(' ', '.', ':')}: {string.Join(", ", selected.Select(o => o.ShortId))} (selected)");
                    _objects.AddRange(selected.Select(o => new ObjRef(o)));
                    return Result.Success;
                }
            }

            if (DeselectAllBeforePostSelect) doc.Objects.UnselectAll();
            while (true)
            {
                var line = CommandLine.Ask(_prompt);
                if (string.IsNullOrEmpty(line)) return Result.Cancel;

                var picked = new List<RhinoObject>();
                string refused = null;
                foreach (var word in line.Split(',').Select(w => w.Trim()).Where(w => w.Length > 0))
                {
                    var found = doc.Objects.Lookup(word);
                    if (found.Count == 0)
                    {
                        refused = $"No object matches '{word}'.";
                        break;
                    }
                    var accepted = found.Where(o => o.Passes(GeometryFilter)).ToList();
                    if (accepted.Count == 0)
                    {
                        refused = $"'{word}' is not a {GeometryFilter} object.";
                        break;
                    }
                    picked.AddRange(accepted.Where(o => !picked.Contains(o)));
                }
                if (refused == null && picked.Count < min) refused = $"Select at least {min} object(s).";
                if (refused == null && max > 0 && picked.Count > max) refused = $"Select at most {max} object(s); the short ids (#3) name one object each.";
                if (refused != null)
                {
                    RhinoApp.WriteLine(refused);
                    continue;
                }
                _objects.AddRange(picked.Select(o => new ObjRef(o)));
                return Result.Success;
            }
        }
    }
}
