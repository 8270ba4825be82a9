/*
 * Builds a controls-remapping settings tab for one action category. It puts a localized name row
 * and mapping cells into keyboard and joystick columns, in three spacer-separated groups: buttons,
 * split axes and full axes. Clicking a cell opens a popup and starts Rewired InputMapper
 * listeners, either a keyboard/mouse pair per player or one mapper per player and joystick. The
 * first input mapped stops its sibling mappers, saves the map, reloads it and reparses the cells.
 * GlobalUI maps are disabled while listening and re-enabled after a delay. Elements bound to
 * excluded GlobalUI actions are kept in static sets and refused as new bindings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rewired;
using TalviNix.UI;
using TalviNix.Utils;
using TalviNix.DevCon;
using TMPro;
using UnityEngine;

namespace TalviNix
{
    public class ControlsSettingsMapping : ControllerSettingsMenuTab
    {
        [Header("Parameters")]
        public          float                        timeout = 5;
		public          string                       mappingCategory;
		[Header("References")]
		public          ControlsMappingEntry         entry;
        public          RectTransform                spacer;
		public          RectTransform                keyboardParent;
		public          RectTransform                joyParent;
		public          TMP_Text                     namePrefab;
		public          RectTransform                nameParent;
		[Header("Special Considerations")]
		public          string[]                     fullAxisActions;
		/// <summary>
		/// Axis actions listed here get two rows, one per pole, in both columns.
		/// </summary>
		public          string[]                     splitAxisActions;
        [Space()]
        public          string[]                     excludedGlobalUIActions;
        
		/// <summary>
		/// These three lists decide which cells are reparsed after a remap or a reset. Keyboard
		/// split-axis cells are placed in the key-and-mouse button list.
		/// </summary>
		private         List<ControlsMappingEntry>   _remapButtonsJoy        = new List<ControlsMappingEntry>();
		private         List<ControlsMappingEntry>   _remapButtonsKeyAndMouse= new List<ControlsMappingEntry>();
		private         List<ControlsMappingEntry>   _remapAxisJoy           = new List<ControlsMappingEntry>();
		/// <summary>
		/// Maps each cell to the descriptive name shown as the popup title. Every key is a fresh
		/// instance, so Add never meets a duplicate.
		/// </summary>
		private         Dictionary<ControlsMappingEntry, string>   _entryNameTable = new Dictionary<ControlsMappingEntry, string>();
		private         InputMapper.Options          _buttonMapperOptions;
		private         InputMapper.Options          _axisMapperOptions;
		/// <summary>
		/// Records whether GlobalUI maps are enabled, so repeated enable or disable requests do
		/// nothing.
		/// </summary>
		private         bool                         _globalUIStatus            = true;
		/// <summary>
		/// Lets mapper event handlers find the data for the mapper that raised them.
		/// </summary>
		private         Dictionary<InputMapper, JoyMapperData>    _joyMapperTable = new Dictionary<InputMapper, JoyMapperData>();
		/// <summary>
		/// Holds two keys per player, the keyboard and the mouse mapper, and both point to the same
		/// data.
		/// </summary>
		private         Dictionary<InputMapper, KeyMouseMapperData>    _keyMapperTable = new Dictionary<InputMapper, KeyMouseMapperData>();
        private         RewiredUserData_PlatformStorage _platformStorage;
        /// <summary>
        /// Picks the delay before GlobalUI is re-enabled: 1 s after a successful mapping, 0.1 s
        /// otherwise.
        /// </summary>
        private         bool                         _remapSuccess;   
        /// <summary>
        /// Category of the cell being remapped, used when the mapped result is saved.
        /// </summary>
        private         string                       _mapCategoryName;
        private         bool                         _overlappingMouseAndKey;
        
        /// <summary>
        /// Static, so the sets are shared by all tabs and filled only by the first Setup. Later
        /// Setups do not rebuild them, even if devices change.
        /// </summary>
        private static  HashSet<int>                 _globalKeyConflictEnements   = new HashSet<int>();
        private static  HashSet<int>                 _globalJoyConflictEnements   = new HashSet<int>();
        private static  HashSet<int>                 _globalMouseConflictEnements = new HashSet<int>();
        private static  bool                         _globalConflictMapGenerated  = false;
        
        private class JoyMapperData
		{
            public Player player;
            public InputMapper joyMapper;
            public ActionElementMap aem;
            public ControllerMap joyMap;
            public ControlsMappingEntry mappingEntry;
		}

        private class KeyMouseMapperData
		{
            public Player player;
            public InputMapper keyMapper;
            public InputMapper mouseMapper;
            /// <summary>
            /// The keyboard or mouse map that held the binding being replaced. It is null when
            /// there was none.
            /// </summary>
            public ControllerMap overlappReplacementMap;
            public ActionElementMap aem;
            public ControllerMap keyMap;
            public ControllerMap mouseMap;
            public ControlsMappingEntry mappingEntry;
		}

        public override void Setup(int tabIdx)
        {
            base.Setup(tabIdx);

            _platformStorage = ReInput.userDataStore as RewiredUserData_PlatformStorage;

            // Reads the system player's GlobalUI maps for the keyboard, the mouse and the first
            // joystick, each only when that device is present.
            if(!_globalConflictMapGenerated)
            {
                foreach(string gActionString in excludedGlobalUIActions)
                {
                    if(ReInput.players.SystemPlayer.controllers.hasKeyboard)
                    foreach(ActionElementMap rKAEM in ReInput.players.SystemPlayer.controllers.maps.GetMap(ControllerType.Keyboard, ReInput.players.SystemPlayer.controllers.Keyboard.id, "GlobalUI", "Default").ElementMapsWithAction(gActionString))
                    {
                        if(!_globalKeyConflictEnements.Contains(rKAEM.elementIdentifierId))
                            _globalKeyConflictEnements.Add(rKAEM.elementIdentifierId);
                    }

                    if(ReInput.players.SystemPlayer.controllers.hasMouse)
                    foreach(ActionElementMap rMAEM in ReInput.players.SystemPlayer.controllers.maps.GetMap(ControllerType.Mouse, ReInput.players.SystemPlayer.controllers.Mouse.id, "GlobalUI", "Default").ElementMapsWithAction(gActionString))
                    {
                        if(!_globalMouseConflictEnements.Contains(rMAEM.elementIdentifierId))
                            _globalMouseConflictEnements.Add(rMAEM.elementIdentifierId);
                    }

                    if(ReInput.players.SystemPlayer.controllers.joystickCount > 0)
                    foreach(ActionElementMap rJAEM in ReInput.players.SystemPlayer.controllers.maps.GetMap(ControllerType.Joystick, ReInput.players.SystemPlayer.controllers.Joysticks[0].id, "GlobalUI", "Default").ElementMapsWithAction(gActionString))
                    {
                        if(!_globalJoyConflictEnements.Contains(rJAEM.elementIdentifierId))
                            _globalJoyConflictEnements.Add(rJAEM.elementIdentifierId);
                    }
                }
            
                _globalConflictMapGenerated = true;
            }

            // The keyboard column needs both a keyboard and a mouse. Columns without devices stay
            // hidden and get no cells.
            bool keyMouseControllersConnected = ReInput.controllers.Keyboard != null && ReInput.controllers.Mouse != null;
            bool joyControllersConnected      = ReInput.controllers.joystickCount > 0;

            keyboardParent.gameObject.SetActive(keyMouseControllersConnected);
            joyParent.     gameObject.SetActive(joyControllersConnected);

            // The three passes fix the row order as buttons, then split axes, then full axes. One
            // name row is added per cell row, so the columns line up by index.
            foreach(var inputAction in ReInput.mapping.ActionsInCategory(mappingCategory))
			{
				if(inputAction.type == InputActionType.Button)
				{
                    _CreateNameEntry(inputAction.descriptiveName);
					
					if(keyMouseControllersConnected)
                    _entryNameTable.Add
                    (
                        _CreateMappingEntry(inputAction, ControllerType.Keyboard, AxisRange.Positive, true), inputAction.descriptiveName
                    );
					
					if(joyControllersConnected)
                    _entryNameTable.Add
                    (
                        _CreateMappingEntry(inputAction, ControllerType.Joystick, AxisRange.Positive, true), inputAction.descriptiveName
                    );
				}
			}
			
            _CreateSeparator();

			foreach(var inputAction in ReInput.mapping.ActionsInCategory(mappingCategory))
			{
                // A split axis produces two rows, positive then negative, each with its own cell
                // per active column.
                if(inputAction.type == InputActionType.Axis && _ShowAsSplitAxis(inputAction.name))
				{
                    _CreateNameEntry(inputAction.positiveDescriptiveName);
                    _CreateNameEntry(inputAction.negativeDescriptiveName);

                    if(keyMouseControllersConnected)
					{
						
                        _entryNameTable.Add(
                            _CreateMappingEntry(inputAction, ControllerType.Keyboard, AxisRange.Positive, false), inputAction.positiveDescriptiveName);
                        _entryNameTable.Add(
                            _CreateMappingEntry(inputAction, ControllerType.Keyboard, AxisRange.Negative, false), inputAction.negativeDescriptiveName);
					}
						
					if(joyControllersConnected)
					{
                        _entryNameTable.Add(
                            _CreateMappingEntry(inputAction, ControllerType.Joystick, AxisRange.Positive, false), inputAction.positiveDescriptiveName); 
                        _entryNameTable.Add(
                            _CreateMappingEntry(inputAction, ControllerType.Joystick, AxisRange.Negative, false), inputAction.negativeDescriptiveName); 
                    }
				}
			}
			
            _CreateSeparator();

            foreach(var inputAction in ReInput.mapping.ActionsInCategory(mappingCategory))
			{
                // Full-axis rows exist only in the joystick column. Because they come last, the
                // missing keyboard cells do not shift any row above them.
                if(inputAction.type == InputActionType.Axis && _ShowAsFullAxis(inputAction.name))
				{
                    if(joyControllersConnected)
					{
                        _CreateNameEntry(inputAction.descriptiveName);

                        _entryNameTable.Add(
                            _CreateMappingEntry(inputAction, ControllerType.Joystick, AxisRange.Full, false), inputAction.descriptiveName);
					}
				}
			}
			
            // Button and axis input are both accepted, along with modifier keys pressed alone but
            // not key combinations. Mouse X and Y movement is ignored. Conflicts are resolved by
            // replacing the existing binding, and the element filter rejects GlobalUI elements.
            _buttonMapperOptions = new InputMapper.Options
            {
                timeout = timeout,
                allowAxes = true,
                allowKeyboardKeysWithModifiers = false,
                checkForConflictsWithSelf = true,
                checkForConflicts = true,
                allowButtons = true,
                allowKeyboardModifierKeyAsPrimary = true,
                isElementAllowedCallback = _IsElementAllowedCallback,
                defaultActionWhenConflictFound = InputMapper.ConflictResponse.Replace,
                ignoreMouseXAxis = true,
                ignoreMouseYAxis = true,
                allowButtonsOnFullAxisAssignment = false
            };
			
            // Same as the button options, except that buttons are refused, so a full-axis cell can
            // only take a real axis.
            _axisMapperOptions = new InputMapper.Options
            {
                timeout = timeout,
                allowAxes = true,
                allowButtons = false,
                checkForConflictsWithSelf = true,
                checkForConflicts = true,
                isElementAllowedCallback = _IsElementAllowedCallbackAxis,
                defaultActionWhenConflictFound = InputMapper.ConflictResponse.Replace,
                ignoreMouseXAxis = true,
                ignoreMouseYAxis = true,
                allowButtonsOnFullAxisAssignment = false
            };

            // Paired with UnregisterProvider in OnCloseParentMenu.
            DevConsole.Instance.RegisterProvider(this);
        }

        /// <summary>
        /// Linear, case-sensitive search from the end. A null array throws.
        /// </summary>
        bool _ShowAsFullAxis(string actionName)
		{
            for(int i = fullAxisActions.Length - 1; i >= 0; --i)
			{
                if(fullAxisActions[i].Equals(actionName))
				{
                    return true;
				}
			}

            return false;
		}

        bool _ShowAsSplitAxis(string actionName)
		{
            for(int i = splitAxisActions.Length - 1; i >= 0; --i)
			{
                if(splitAxisActions[i].Equals(actionName))
				{
                    return true;
				}
			}

            return false;
		}

        void _OnRemapButtonClick(ControlsMappingEntry obj)
		{
            // While the popup is open, clicks are ignored, so only one remap listens at a time.
            if (Menu<MappingPupupMenu>.IsOpen()) return;

            // The popup lasts 0.1 s longer than the mappers, so the mappers time out first.
            MappingPupupMenu.Show(_entryNameTable[obj], obj, timeout+0.1f);
            _remapSuccess           = false;

            // Keyboard cells also cover the mouse, because that routine listens on both devices.
            if(obj.controllerType == ControllerType.Keyboard || obj.controllerType == ControllerType.Mouse)
			{
                StartCoroutine(_KeyboardButtonListenerRoutine(obj));
			}
            else
            {
                if(obj.axisRange == AxisRange.Full)
				{
                    StartCoroutine(_JoystickAxisListenerRoutine(obj));
				}
                else
				{
                    StartCoroutine(_JoystickButtonListenerRoutine(obj));
				}
            }
		}

        /// <summary>
        /// Disabling takes effect at once, while re-enabling is deferred through
        /// _ReEnableGlobalUIRoutine.
        /// </summary>
        void _SetGlobalUI(bool enabled)
		{
            if(_globalUIStatus == enabled) return;

            _globalUIStatus = enabled;

            if(enabled)
			{
                StartCoroutine(_ReEnableGlobalUIRoutine());
			}
            else
			{
                foreach(Player player in ReInput.players.AllPlayers)
                {
                    player.controllers.maps.SetMapsEnabled(false, "GlobalUI");
                }
            }
		}
		
        /// <summary>
        /// Listens on every non-system player's map for every joystick and replaces the first
        /// element bound to the action.
        /// </summary>
        IEnumerator _JoystickAxisListenerRoutine(ControlsMappingEntry obj)
		{   
            _joyMapperTable.Clear();

            _mapCategoryName = obj.categoryName;

            _SetGlobalUI(false);

            // Unscaled time, so the wait also passes while timeScale is zero.
            yield return new WaitForSecondsRealtime(0.1f); 

            // GetPlayers(false) leaves out the system player, unlike the button routine below.
            foreach(Player player in ReInput.players.GetPlayers(false))
			{
                foreach(Joystick joystick in ReInput.controllers.Joysticks)
				{
                    var data = new JoyMapperData();

                    data.player = player;
                    data.mappingEntry = obj;

                    data.joyMap    = data.player.controllers.maps.GetMap(ControllerType.Joystick, joystick.id, obj.categoryName, "Default");

                    if(data.joyMap != null)
                    {
                        data.joyMapper = new InputMapper();
                        data.joyMapper.options = _axisMapperOptions;
                        
                        data.joyMapper.InputMappedEvent += _joyMapper_InputMappedEvent;
                        data.joyMapper.StoppedEvent     += _joyMapper_StoppedEvent;
                        data.joyMapper.ErrorEvent       += _mapper_ErrorEvent;
                        
                        _joyMapperTable.Add(data.joyMapper, data);

                        // Takes the first element map for the action, without filtering by axis
                        // range.
                        data.aem       = data.joyMap.GetFirstElementMapWithAction(obj.actionName, false);

                        InputMapper.Context context = new InputMapper.Context
                        {
                            actionName = obj.actionName,
                            controllerMap = data.joyMap,
                            actionRange = obj.axisRange,
                            actionElementMapToReplace = data.aem != null ? data.joyMap.GetElementMap(data.aem.id) : null
                        };            

                        data.joyMapper.Start(context);
                    }
				}
			}
        }

        IEnumerator _JoystickButtonListenerRoutine(ControlsMappingEntry obj)
		{   
            _joyMapperTable.Clear();
            
            _mapCategoryName = obj.categoryName;

            _SetGlobalUI(false);

            yield return new WaitForSecondsRealtime(0.1f); 
            
            // GetPlayers(true) also includes the system player's joystick maps.
            foreach(Player player in ReInput.players.GetPlayers(true))
			{
                foreach(Joystick joystick in ReInput.controllers.Joysticks)
				{
                    var data       = new JoyMapperData();
                    
                    data.player       = player;
                    data.mappingEntry = obj;
                    data.joyMap       = data.player.controllers.maps.GetMap(ControllerType.Joystick, joystick.id, obj.categoryName, "Default");

                    if(data.joyMap != null)
					{
                        data.joyMapper = new InputMapper();
                        data.joyMapper.options = _buttonMapperOptions;
                        
                        data.joyMapper.InputMappedEvent += _joyMapper_InputMappedEvent;
                        data.joyMapper.StoppedEvent     += _joyMapper_StoppedEvent;
                        data.joyMapper.ErrorEvent       += _mapper_ErrorEvent;
                        
                        _joyMapperTable.Add(data.joyMapper, data);

                        // Chooses the existing element shown for this cell's range as the one to
                        // replace, the same way ControlsMappingEntry picks its glyph.
                        var aems = data.joyMap.ElementMapsWithAction(obj.actionName, false);

                        foreach(ActionElementMap aem in aems)
						{
                            if(aem.ShowInField(obj.axisRange))
							{
                                data.aem = aem;
                                break;
							}
						}

                        InputMapper.Context context = new InputMapper.Context
                        {
                            actionName = obj.actionName,
                            controllerMap = data.joyMap,
                            actionRange = obj.axisRange,
                            actionElementMapToReplace = data.aem != null ? data.joyMap.GetElementMap(data.aem.id) : null
                        };                        
                        
                        data.joyMapper.Start(context);
                    }
				}
			}
        }

        /// <summary>
        /// Starts a keyboard mapper and a mouse mapper for each non-system player that has both
        /// devices. Whichever maps first stops both.
        /// </summary>
        IEnumerator _KeyboardButtonListenerRoutine(ControlsMappingEntry obj)
        {
            ActionElementMap aem;
            ControllerMap map;
            InputAction action = ReInput.mapping.GetAction(obj.actionName);

            _keyMapperTable.Clear();

            _SetGlobalUI(false);

            _mapCategoryName = obj.categoryName;

            yield return new WaitForSecondsRealtime(0.1f);

            foreach(Player player in ReInput.players.AllPlayers)
			{
                if (player.controllers.hasKeyboard && player.controllers.hasMouse && player != ReInput.players.SystemPlayer)
                {
                    var data = new KeyMouseMapperData();
                    data.player       = player;
                    data.mappingEntry = obj;
                    
                    data.keyMapper    = new InputMapper();
                    data.keyMapper.options = _buttonMapperOptions;
                    
                    // Both mappers are stored before the maps are checked. If either map is
                    // missing, they stay in the table without being started.
                    _keyMapperTable.Add(data.keyMapper, data);
                    
                    data.mouseMapper    = new InputMapper();
                    data.mouseMapper.options = _buttonMapperOptions;
                    
                    _keyMapperTable.Add(data.mouseMapper, data);
                    
                    var keyboardMap = player.controllers.maps.GetMap(ControllerType.Keyboard, player.controllers.Keyboard.id, obj.categoryName, "Default");
                    var mouseMap    = player.controllers.maps.GetMap(ControllerType.Mouse,    player.controllers.Mouse.id,    obj.categoryName, "Default");

                    if(keyboardMap != null && mouseMap != null)
					{
                        aem = null;
                        map = null;
                        
                        var aems = keyboardMap.ElementMapsWithAction(action.id, false);
                        
                        foreach(ActionElementMap kaem in aems)
                        {
                            if(kaem.ShowInField(obj.axisRange))
                            {
                                aem = kaem;
                                break;
                            }
                        }

                        // The mouse map is searched only when the keyboard holds no binding for
                        // this range.
                        if(aem == null)
						{
                            aems = mouseMap.ElementMapsWithAction(action.id, false);
                        
                            foreach(ActionElementMap maem in aems)
                            {
                                if(maem.ShowInField(obj.axisRange))
                                {
                                    aem = maem;
                                    break;
                                }
                            }
						}

                        // This records which device holds the current binding, so a new input on
                        // the other device can delete it.
                        if(keyboardMap.ContainsElementMap(aem))
						{
                            map = keyboardMap;
                        }
                        else if(mouseMap.ContainsElementMap(aem))
						{
                            map = mouseMap;
                        }
                        
                        data.keyMap  = keyboardMap;
                        data.mouseMap  = mouseMap;
                        data.overlappReplacementMap = map;
                        data.aem     = aem;

                        // True when an existing binding was found. Both contexts are then given
                        // its id to replace.
                        _overlappingMouseAndKey = map != null;

                        InputMapper.Context keyContext = new InputMapper.Context
                        {
                            actionName = obj.actionName,
                            controllerMap = keyboardMap,
                            actionRange = obj.axisRange,
                            actionElementMapToReplace = _overlappingMouseAndKey ? keyboardMap.GetElementMap(aem.id) : null
                        };  

                        InputMapper.Context mouseContext = new InputMapper.Context
                        {
                            actionName = obj.actionName,
                            controllerMap = mouseMap,
                            actionRange = obj.axisRange,
                            actionElementMapToReplace = _overlappingMouseAndKey ? mouseMap.GetElementMap(aem.id) : null
                        };  

                        data.mouseMapper.options = _buttonMapperOptions;
                        
                        data.mouseMapper.InputMappedEvent += _keyMouseMapper_InputMappedEventButton;
                        data.mouseMapper.StoppedEvent     += _keyMouseMapper_StoppedEvent;
                        data.mouseMapper.ErrorEvent       += _mapper_ErrorEvent;

                        data.keyMapper.options = _buttonMapperOptions;
                        
                        data.keyMapper.InputMappedEvent += _keyMouseMapper_InputMappedEventButton; 
                        data.keyMapper.StoppedEvent     += _keyMouseMapper_StoppedEvent;
                        data.keyMapper.ErrorEvent       += _mapper_ErrorEvent;

                        // The mouse mapper is started before the keyboard mapper.
                        data.mouseMapper.Start(mouseContext);
                        data.keyMapper.Start(keyContext);
					}
                }
            }
        } 

        /// <summary>
        /// Keyboard cells go to the keyboard column and every other type goes to the joystick
        /// column. Keyboard full-axis cells join no refresh list. The immediate Reparse shows the
        /// current binding.
        /// </summary>
        ControlsMappingEntry _CreateMappingEntry(InputAction inputAction, ControllerType type, AxisRange axisRange, bool isButton)
		{
            var newEntry = UnityEngine.Object.Instantiate(entry);
			
            newEntry.actionName    = inputAction.name;
            newEntry.controllerType= type;
			newEntry.axisRange     = axisRange;
			newEntry.categoryName  = mappingCategory;
			newEntry.isButton      = isButton;
			newEntry.transform.SetParent(type == ControllerType.Keyboard ? keyboardParent : joyParent);
            newEntry.gameObject.SetActive(true);
			newEntry.transform.Defaults();

            // Every cell routes its clicks into _OnRemapButtonClick.
            newEntry.AddListener(_OnRemapButtonClick);
			newEntry.Reparse();

            if(isButton)
			{
                if(type == ControllerType.Joystick)
				{
                    _remapButtonsJoy.Add(newEntry);
				}
                else
				{
                    _remapButtonsKeyAndMouse.Add(newEntry);
				}
			}
			else
			{
                if(type == ControllerType.Joystick)
				{
                    _remapAxisJoy.Add(newEntry);
				}
                else
                {
                    if(axisRange != AxisRange.Full)
					{
                        _remapButtonsKeyAndMouse.Add(newEntry);
					}
				}
			}

			return newEntry;
		}

        TMP_Text _CreateNameEntry(string name)
		{
            // The stored name is used as a localization key. The untranslated descriptive name
            // still keys the popup title table.
            var newName = UnityEngine.Object.Instantiate(namePrefab, nameParent);
            newName.text = LocalizationManager.Instance.TryGetLocalizedText(name);
            
            newName.gameObject.SetActive(true);
            
            return newName;
		}

        /// <summary>
        /// Adds a spacer to all three columns so that rows stay aligned.
        /// </summary>
        void _CreateSeparator()
		{
            UnityEngine.Object.Instantiate(spacer, nameParent)    .gameObject.SetActive(true);
            UnityEngine.Object.Instantiate(spacer, keyboardParent).gameObject.SetActive(true);
            UnityEngine.Object.Instantiate(spacer, joyParent)     .gameObject.SetActive(true);
		}

		public override void OnCloseParentMenu(bool discardChanges)
		{
            // Hides a popup that is still open, then unregisters from the dev console.
            if (Menu<MappingPupupMenu>.IsOpen())
            {
                SimpleMenu<MappingPupupMenu>.Hide();
            }

			base.OnCloseParentMenu(discardChanges);

            DevConsole.Instance.UnregisterProvider(this);
        }

		/// <summary>
		/// Stops both mappers of the pair. If the new element landed on the other device's map, the
		/// old binding is deleted there, so the action is not bound on both keyboard and mouse.
		/// </summary>
		void _keyMouseMapper_InputMappedEventButton(InputMapper.InputMappedEventData obj)
		{
            _remapSuccess = true;
            KeyMouseMapperData data = _keyMapperTable[obj.inputMapper];

            data.keyMapper.Stop();
            data.mouseMapper.Stop();

            if(data.overlappReplacementMap != null && obj.actionElementMap.controllerMap != data.overlappReplacementMap)
			{
                data.overlappReplacementMap.DeleteElementMap(data.aem.id);
			}
            
            // Only KeyboardAndMousePlayer's maps are saved, reloaded from storage and reflected in
            // the cells. Other players keep the change only in memory.
            if(data.player == InputManager.Instance.KeyboardAndMousePlayer)
			{
                InputManager.Instance.SaveControllerMap(data.mouseMap, ControllerType.Mouse, _mapCategoryName);
                InputManager.Instance.SaveControllerMap(data.keyMap,   ControllerType.Keyboard, _mapCategoryName);

                ReInput.userDataStore.Save();
                _platformStorage.Load(ControllerType.Mouse, _mapCategoryName);
                _platformStorage.Load(ControllerType.Keyboard, _mapCategoryName);
            
                // Every keyboard cell is reparsed, because a replaced conflict can change another
                // row's binding.
                for(int i = _remapButtonsKeyAndMouse.Count - 1; i >= 0; --i)
                {
                    _remapButtonsKeyAndMouse[i].Reparse();	
                }

                if (Menu<MappingPupupMenu>.IsOpen())
                {
                    MappingPupupMenu.UpdateMapString();
                }
            }
            
            _SetGlobalUI(true); 
		}

		/// <summary>
		/// _SetGlobalUI ignores repeated requests, so this is harmless after a mapped event has
		/// already re-enabled the UI.
		/// </summary>
		void _keyMouseMapper_StoppedEvent(InputMapper.StoppedEventData obj)
		{
            _SetGlobalUI(true);
		}

		/// <summary>
		/// Stops every joystick mapper, then saves and reloads the map of the mapper that fired,
		/// whichever player it belongs to.
		/// </summary>
		void _joyMapper_InputMappedEvent(InputMapper.InputMappedEventData obj)
		{
            _remapSuccess = true;
            
            foreach(JoyMapperData data in _joyMapperTable.Values)
			{
                data.joyMapper.Stop();
			}

            JoyMapperData tData = _joyMapperTable[obj.inputMapper];
            
            InputManager.Instance.SaveControllerMap(tData.joyMap, ControllerType.Joystick, _mapCategoryName);
            
            ReInput.userDataStore.Save();
            _platformStorage.Load(ControllerType.Joystick, _mapCategoryName);

            // Both joystick lists are refreshed, since conflict replacement can affect button and
            // axis cells alike.
            for(int i = _remapButtonsJoy.Count - 1; i >= 0; --i)
            {
                _remapButtonsJoy[i].Reparse();	
            }
            
            for(int i = _remapAxisJoy.Count - 1; i >= 0; --i)
            {
                _remapAxisJoy[i].Reparse();
            }
            
            if (Menu<MappingPupupMenu>.IsOpen())
            {
                MappingPupupMenu.UpdateMapString();
            }
            
            _SetGlobalUI(true);
		}

		void _joyMapper_StoppedEvent(InputMapper.StoppedEventData obj)
		{
            _SetGlobalUI(true);
		}

        /// <summary>
        /// Re-enables GlobalUI first, so an error never leaves it disabled, and then logs the
        /// message.
        /// </summary>
        void _mapper_ErrorEvent(InputMapper.ErrorEventData obj)
		{
            _SetGlobalUI(true);

			Debug.LogError(obj.message);
        }

        /// <summary>
        /// Refuses elements used by excluded GlobalUI actions for the keyboard, mouse and joystick,
        /// and refuses the negative pole of any joystick element whose name contains "Trigger". All
        /// other controller types are allowed.
        /// </summary>
        protected virtual bool _IsElementAllowedCallback(ControllerPollingInfo pollingInfo) {
            switch(pollingInfo.controller.type) {
                case ControllerType.Keyboard: {
                                                  return !_globalKeyConflictEnements.Contains(pollingInfo.elementIdentifierId);
                                              }
                case ControllerType.Mouse: {
                                               return !_globalMouseConflictEnements.Contains(pollingInfo.elementIdentifierId);
                                           }

                case ControllerType.Joystick: {
                                                  if (pollingInfo.axisPole == Pole.Negative && pollingInfo.elementIdentifierName.Contains("Trigger"))
                                                      return false;
                                                  return !_globalJoyConflictEnements.Contains(pollingInfo.elementIdentifierId);
                                              }
                default: return true;
            }
        }

		/// <summary>
		/// Same filter as for buttons, kept separate so a subclass can override it.
		/// </summary>
		protected virtual bool _IsElementAllowedCallbackAxis(ControllerPollingInfo pollingInfo) 
		{
            return _IsElementAllowedCallback(pollingInfo);
        }
        
        /// <summary>
        /// Resets keyboard, mouse and joystick maps for this page's category only, then reparses
        /// every tracked cell.
        /// </summary>
        public void BtnResetPage()
		{
            _platformStorage.ResetControllerMap(ControllerType.Keyboard, mappingCategory);
            _platformStorage.ResetControllerMap(ControllerType.Mouse, mappingCategory);			
			_platformStorage.ResetControllerMap(ControllerType.Joystick, mappingCategory);
			
            for(int i = _remapButtonsKeyAndMouse.Count - 1; i >= 0; --i)
			{
				_remapButtonsKeyAndMouse[i].Reparse();	
			}
			
            for(int i = _remapButtonsJoy.Count - 1; i >= 0; --i)
			{
				_remapButtonsJoy[i].Reparse();	
			}
			
            for(int i = _remapAxisJoy.Count - 1; i >= 0; --i)
			{
				_remapAxisJoy[i].Reparse();
			}
		} 
        
        IEnumerator _ReEnableGlobalUIRoutine()
        {
            // For example, after a successful mapping GlobalUI comes back after 1 s, and after a
            // timeout or error after 0.1 s. It is re-enabled for all players, and then any open
            // popup is hidden.
            yield return new WaitForSecondsRealtime(_remapSuccess ? 1f : 0.1f);

            foreach(Player player in ReInput.players.AllPlayers)
            {
                player.controllers.maps.SetMapsEnabled(true, "GlobalUI");
            }

            if (Menu<MappingPupupMenu>.IsOpen())
            {
                SimpleMenu<MappingPupupMenu>.Hide();
            }
        }

    }    
}
