/*
 * Keeps one persistent component that picks a glyph table for the current input mode and finds
 * which controller glyph map and sprite id stand for a bound input element. Awake keeps one
 * instance across scene loads. Start selects the table for the InputManager's mode and selects it
 * again on every mode change. When the selected table changes, every TextGlyphParser is refreshed
 * and OnGlyphTableUpdated is raised. Joystick lookups try a map that matches the hardware GUID
 * first, then a template map reached through the controller's first template; other controller
 * types match by type alone.
 */
namespace TalviNix {
    using System;
    using UnityEngine;
    using System.Collections.Generic;
    using Rewired;

    public class GlyphTableManager : MonoBehaviour {
        /// <summary>
        /// Assigned in Awake to the first instance, and cleared in OnDestroy only when the
        /// destroyed object is that instance.
        /// </summary>
        public static GlyphTableManager Instance { get; private set; }
        public char glyphTextDelimiter = '$';
        public char glyphContextMarker = '#';
        [Serializable]
        public class InputModeGlyphTable {
            public ControllerType type;
            public GlyphTable table;
        }
        public InputModeGlyphTable[] tables;
        public ControllerGlyphMap[] glyphMaps;
        public ContextActionTable contextActions;
        public event Action<GlyphTable> OnGlyphTableUpdated;
        /// <summary>
        /// Null until _SetCurrentTable has run in Start.
        /// </summary>
        public GlyphTable Table {
            get {
                if (_currentTable == null) return null;
                return _currentTable.table;
            }
        }
        /// <summary>
        /// Returns the table of the first entry whose type matches, so later duplicates are
        /// ignored; returns null when tables is unassigned or nothing matches.
        /// </summary>
        public GlyphTable GetTable (ControllerType type) {
            if (tables == null) return null;
            InputModeGlyphTable table = Array.Find(tables, t => t.type == type);
            if (table == null) return null;
            return table.table;
        }
        public string[] GetContextActions(string actionName, ControllerType type, InputManager.ControlMode mode) {
            return contextActions.GetContextActions(actionName, type, mode);
        }
        public class GlyphResult {
            public int id;
            public ScriptableObject spriteAtlas;
        }

        // Search for a glyph. Returns a GlyphResult instance and null if not found.
        private List<ControllerTemplateElementTarget> _tempTemplateElementTargets;
        /// <summary>
        /// Returns null when no map is found or the map's GetGlyphId gives -1. When a template is
        /// used, elementIdentifierId is swapped for the template element's id so that the template
        /// map is indexed by template ids.
        /// </summary>
        public GlyphResult GetGlyphId(Rewired.Controller controller, ActionElementMap elementMap, bool useControllerTemplate = true) {
            int elementIdentifierId = elementMap.elementIdentifierId;
            ControllerGlyphMap map = null;
            if (controller.type == ControllerType.Joystick) {
                // Joystick controller - check for hardware GUID first
                Guid hardwareTypeGuid = Guid.Empty;
                hardwareTypeGuid = controller.hardwareTypeGuid;
                if (hardwareTypeGuid != Guid.Empty) {
                    map = System.Array.Find(glyphMaps, (cm) => {
                        return cm.controllerType == ControllerType.Joystick &&
                            cm.Guid == hardwareTypeGuid &&
                            cm.isTemplate == false;
                    });
                }
                // No controller glyph map found - try to get a template
                if (map == null && useControllerTemplate) {
                    if (controller.templateCount > 0) {
                        var template = controller.Templates[0]; // get the first template
                        // The list is kept between calls and cleared before each use, so results
                        // from an earlier call never leak into this one.
                        if (_tempTemplateElementTargets == null) _tempTemplateElementTargets = new List<ControllerTemplateElementTarget>();
                        _tempTemplateElementTargets.Clear();
                        // Only the first target is used. If the template yields no target,
                        // hardwareTypeGuid keeps the controller's own GUID, and the next search
                        // looks for a template map under that GUID.
                        if (template.GetElementTargets(elementMap, _tempTemplateElementTargets) > 0) {
                            elementIdentifierId = _tempTemplateElementTargets[0].element.id;
                            hardwareTypeGuid = template.typeGuid;
                        }
                    }
                    // Find again with the template guid
                    if (hardwareTypeGuid != Guid.Empty) {
                        map = System.Array.Find(glyphMaps, (cm) => {
                            return cm.controllerType == ControllerType.Joystick &&
                                cm.Guid == hardwareTypeGuid &&
                                cm.isTemplate == true;
                        });
                    }
                }
            } else {
                // Non-joystick controllers take the first map of the same controller type; GUID
                // and isTemplate are not checked.
                map = System.Array.Find(glyphMaps, (cm) => {
                    return cm.controllerType == controller.type;
                });
            }
            // Try to get the glyph
            if (map == null) return null;
            int glyphId = map.GetGlyphId(elementIdentifierId);
            if (glyphId == -1) return null;
            return new GlyphResult() {
                id = glyphId,
                spriteAtlas = map.spriteAtlas,
            };
        }

        /// <summary>
        /// Gets the GlyphMap from a Controller.
        /// If controller is null, falls back to keyboard.
        /// </summary>
        public ControllerGlyphMap GetGlyphMap(Rewired.Controller controller, bool useControllerTemplate = true) {
            // If controller is null, default to keyboard
            ControllerGlyphMap map = null;
            // A null controller is treated as a keyboard and gets the first keyboard map, or null
            // if there is none.
            if (controller == null) {
                if (map == null) {
                    map = Array.Find(glyphMaps, cm => cm.controllerType == ControllerType.Keyboard);
                }
                return map;
            }

            if (controller.type == ControllerType.Joystick) {
                // Joystick controller - check for hardware GUID first
                Guid hardwareTypeGuid = Guid.Empty;
                hardwareTypeGuid = controller.hardwareTypeGuid;
                if (hardwareTypeGuid != Guid.Empty) {
                    map = System.Array.Find(glyphMaps, (cm) => {
                        return cm.controllerType == ControllerType.Joystick &&
                            cm.Guid == hardwareTypeGuid &&
                            cm.isTemplate == false;
                    });
                }
                // No controller glyph map found - try to get a template
                if (map == null && useControllerTemplate) {
                    if (controller.templateCount > 0) {
                        var template = controller.Templates[0]; // get the first template
                        // Unlike GetGlyphId, the template GUID is taken whenever the controller
                        // has any template, without checking element targets.
                        hardwareTypeGuid = template.typeGuid;
                    }
                    if (hardwareTypeGuid != Guid.Empty) {
                        map = System.Array.Find(glyphMaps, (cm) => {
                            return cm.controllerType == ControllerType.Joystick &&
                                cm.Guid == hardwareTypeGuid &&
                                cm.isTemplate == true;
                        });
                    }
                }
            }
            // Last fallback: the first map of the controller's type. A joystick with no GUID or
            // template match therefore gets the first joystick map, whatever its isTemplate value.
            if (map == null) {
                map = Array.Find(glyphMaps, cm => cm.controllerType == controller.type);
            }
            return map;
        }

        void Awake() {
            if (Instance == null) {
                Instance = this;
                // Survives scene loads; a later duplicate is destroyed in the branch below.
                DontDestroyOnLoad(this.gameObject);
            } else if (Instance != this) {
                Destroy(this.gameObject);
            }
        }

        void Start () {
            _SetCurrentTable();
            // The mode argument is ignored; the table is looked up again from
            // InputManager.Instance.InputMode. This needs InputManager.Instance to exist by Start.
            InputManager.Instance.OnInputModeChanged += mode => _SetCurrentTable();
        }

        void OnDestroy() {
            if(Instance == this) {
                Instance = null;
            }
        }

        private InputModeGlyphTable _currentTable;
        void _SetCurrentTable () {
            InputModeGlyphTable newTable = Array.Find(tables, t => t.type == InputManager.Instance.InputMode);
            // Table references are compared, so switching between two modes that share one
            // GlyphTable causes no refresh or event.
            if (_currentTable == null || _currentTable.table != newTable.table) {
                _currentTable = newTable;
                _UpdateGlyphs();
            }
        }

        void _UpdateGlyphs () {
            // Each parser is refreshed before subscribers are told, so the event sees the parsers
            // already updated.
            TextGlyphParser[] parsers = FindObjectsOfType<TextGlyphParser>();
            if (parsers != null && parsers.Length > 0) {
                foreach (var p in parsers) {
                    p.Refresh();
                }
            }
            if (OnGlyphTableUpdated != null) OnGlyphTableUpdated(_currentTable.table);
        }
    }
}
