/*
 * Collects the public fields marked as int, float or bool modifiable parameters from the match
 * parameters, the maps, the character configuration and the weapon, avatar and gadget arrays of
 * the match parameters. Dev console commands then read and write those fields by container name
 * and field tag. SeekParameters builds a dictionary from each container to wrappers for its marked
 * fields once, guarded by a latch, and then merges in any containers registered through
 * AddContainer. ResetAttributes calls DestroyShallowCopy on every collected container and clears
 * the latch, so the next SeekParameters rebuilds everything. The static console commands reach the
 * component through the instance stored in Awake.
 */
using System.Collections.Generic;
using System.Reflection;
using TalviNix.CustomParameters;
using TalviNix.DevCon;
using UnityEngine;

namespace TalviNix
{
    /// <summary>
    /// Class that allows you to set game parameters straight from the dev console
    /// IModefiableContainer & Any of the fields with attribute - IModefiableParam ->
    /// both works only with types: int, float, bool
    /// </summary>
    public class CustomParamsManager : MonoBehaviour
    {
        /// <summary>
        /// True once SeekParameters has finished a full collection and until ResetAttributes runs;
        /// it reads the same latch as the field below.
        /// </summary>
        public bool ParamsReady => _genVar;

        //collection if variables created from last match mode
        private List<ISerialisedModifiableParam> _serialiseds;

        /// <summary>
        /// Latch for the one-time collection in SeekParameters; it is cleared only by
        /// ResetAttributes, so a second GenVar otherwise only picks up newly added local containers.
        /// </summary>
        private bool _genVar;
        /// <summary>
        /// Running index given to each wrapped field in collection order. It is reset to 0 only
        /// when a full collection starts, so locally added containers continue from the last index;
        /// for example, if the match parameters have 3 marked fields they get 0, 1 and 2, and the
        /// first map's first marked field gets 3.
        /// </summary>
        private int _varIdx;
        /// <summary>
        /// Maps each collected container to the wrappers for its marked fields. It is null before
        /// SeekParameters and again after ResetAttributes. Keys must be distinct, because
        /// Dictionary.Add throws on a duplicate key.
        /// </summary>
        private Dictionary<IModifiableContainer, List<ISerialisedModifiableParam>> _originalContainers;

        /// <summary>
        /// Containers registered through AddContainer. ResetAttributes leaves them in place, and
        /// SeekParameters merges them into the dictionary on every call.
        /// </summary>
        private List<IModifiableContainer> _localContainers;

        /// <summary>
        /// Taken from this GameObject in Awake; SeekParameters falls back to the event manager's
        /// transform when this is null.
        /// </summary>
        private CharacterSetup _charSetup;

        /// <summary>
        /// Set in Awake and cleared in OnDestroy. Every static console command dereferences it, so
        /// the commands need a live component.
        /// </summary>
        private static CustomParamsManager _instance;

        /// <summary>
        /// Flat list of all wrappers across containers, in dictionary enumeration order, or null
        /// before a collection has been made.
        /// </summary>
        public List<ISerialisedModifiableParam> SerialisedModifiables
        {
            get
            {
                if (!_genVar) return null;
                // Built on first read and cached until ResetAttributes nulls it. Containers that
                // _AddLocalContainers merges after the list is built do not appear in it.
                if (_serialiseds == null)
                {
                    _serialiseds = new List<ISerialisedModifiableParam>();
                    foreach (var container in _originalContainers)
                        _serialiseds.AddRange(container.Value);
                }

                return _serialiseds;
            }
        }

        private void Awake()
        {
            _instance = this;
            _localContainers = new List<IModifiableContainer>();

            // Registers this component as a provider with the dev console; OnDestroy unregisters
            // it.
            DevConsole.Instance.RegisterProvider(this);

            _charSetup = GetComponent<CharacterSetup>();
        }

        private void OnDestroy()
        {
            // Releases the collected containers' shallow copies before the static reference is
            // dropped.
            ResetAttributes();
            _instance = null;

            DevConsole.Instance.UnregisterProvider(this);
        }

        /// <summary>
        /// Returns at once unless a custom mode was requested. Only the first call after a reset
        /// walks all sources; later calls only merge newly registered local containers.
        /// </summary>
        public virtual void SeekParameters()
        {
            if (!GameManagers.ModeManager.RequestCustomMode) return;

            if (!_genVar)
            {
                _varIdx = 0;
                // Calls DestroyShallowCopy on any earlier collection's containers before the
                // dictionary is replaced.
                ResetAttributes();
                _originalContainers = new Dictionary<IModifiableContainer, List<ISerialisedModifiableParam>>();

                var mp = MatchMode.Parameters;
                // CreateShallowCopy is called on the match parameters before their fields are
                // wrapped; ResetAttributes later calls DestroyShallowCopy on each key.
                mp.CreateShallowCopy();
                _originalContainers.Add(mp, GetAllModifiableFields(mp));

                // Falls back to the CharacterSetup on the event manager's transform when this
                // GameObject has none.
                if (_charSetup == null)
                    _charSetup = GameManagers.Events.transform.GetComponent<CharacterSetup>();

                for (int i = 0; i < MatchMode.MapList.Length; i++)
                    _originalContainers.Add(MatchMode.MapList[i], GetAllModifiableFields(MatchMode.MapList[i]));

                // The boss, hero and hero-gadget containers are added only when a CharacterSetup
                // was found.
                if (_charSetup)
                {
                    for (int i = 0; i < _charSetup.playableCharactersConfig.BossesCount; i++)
                        _originalContainers.Add(_charSetup.playableCharactersConfig[PlayerFaction.BOSS, i], GetAllModifiableFields(_charSetup.playableCharactersConfig[PlayerFaction.BOSS, i]));

                    for (int i = 0; i < _charSetup.playableCharactersConfig.HeroesCount; i++)
                        _originalContainers.Add(_charSetup.playableCharactersConfig[PlayerFaction.HERO, i], GetAllModifiableFields(_charSetup.playableCharactersConfig[PlayerFaction.HERO, i]));

                    // Each hero gadget index yields an array, and every element of that array is
                    // added as its own container.
                    for (int i = 0; i < _charSetup.playableCharactersConfig.HeroGadgetsCount; i++)
                        for (int j = 0; j < _charSetup.playableCharactersConfig.GetGadgetByIndex(i).Length; j++)
                            _originalContainers.Add(_charSetup.playableCharactersConfig.GetGadgetByIndex(i)[j], GetAllModifiableFields(_charSetup.playableCharactersConfig.GetGadgetByIndex(i)[j]));
                }

                // save weapons parameters
                for (int i = 0, n = mp.heroWeapons.Length; i < n; i++)
                    _originalContainers.Add(mp.heroWeapons[i], GetAllModifiableFields(mp.heroWeapons[i]));

                // The order of these loops fixes the _varIdx numbering of the wrapped fields.
                for (int i = 0, n = mp.bossWeapons.Length; i < n; i++)
                    _originalContainers.Add(mp.bossWeapons[i], GetAllModifiableFields(mp.bossWeapons[i]));

                // save avatars parameters
                for (int i = 0, n = mp.bosses.Length; i < n; i++)
                    _originalContainers.Add(mp.bosses[i], GetAllModifiableFields(mp.bosses[i]));

                for (int i = 0, n = mp.heroes.Length; i < n; i++)
                    _originalContainers.Add(mp.heroes[i], GetAllModifiableFields(mp.heroes[i]));

                for (int i = 0, n = mp.bossGadgets.Length; i < n; i++)
                    _originalContainers.Add(mp.bossGadgets[i], GetAllModifiableFields(mp.bossGadgets[i]));

                for (int i = 0, n = mp.heroGadgets.Length; i < n; i++)
                    _originalContainers.Add(mp.heroGadgets[i], GetAllModifiableFields(mp.heroGadgets[i]));

                // Set only after every source has been added, so the latch marks a complete
                // collection.
                _genVar = true;
            }

            // Runs on repeat calls as well, so containers registered after the first collection
            // are still picked up. The ContainsKey check keeps them from being added twice.
            _AddLocalContainers();
        }

        private void _AddLocalContainers()
        {
            for (int i = 0; i < _localContainers.Count; i++)
            {
                if (!_originalContainers.ContainsKey(_localContainers[i]))
                    _originalContainers.Add(_localContainers[i], GetAllModifiableFields(_localContainers[i]));
            }
        }

        /// <summary>
        /// Queues a container for the next SeekParameters call; it does not touch the collected
        /// dictionary. Returns false for null or for a container that is already registered.
        /// </summary>
        public bool AddContainer(IModifiableContainer container)
        {
            if (container != null && !_localContainers.Contains(container))
            {
                _localContainers.Add(container);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Does nothing when no collection exists. Otherwise it calls DestroyShallowCopy on each
        /// key and clears the dictionary, the cached flat list and the latch.
        /// </summary>
        public void ResetAttributes()
        {
            if (_originalContainers == null) return;

            foreach (var container in _originalContainers)
                container.Key.DestroyShallowCopy();

            _originalContainers = null;
            _serialiseds = null;
            _genVar = false;
        }

        /// <summary>
        /// Wraps each public field of the container's runtime type that carries one of the three
        /// attributes. The attributes are checked in the order int, float, bool, so a field with
        /// several of them gets only the first matching wrapper. Unmarked fields are skipped and
        /// use no index.
        /// </summary>
        private List<ISerialisedModifiableParam> GetAllModifiableFields(IModifiableContainer gParams)
        {
            List<ISerialisedModifiableParam> fields = new List<ISerialisedModifiableParam>();
            FieldInfo[] itsFields = gParams.GetType().GetFields();
            for (int i = 0; i < itsFields.Length; i++)
            {
                var nAttr = itsFields[i].IsDefined(typeof(IntModifiableParam), true);
                if (nAttr)
                    fields.Add(new SerialisedModifiableInt(gParams, itsFields[i], _varIdx++));
                else
                {
                    var fAttr = itsFields[i].IsDefined(typeof(FloatModifiableParam), true);
                    if (fAttr)
                        fields.Add(new SerialisedModifiableFloat(gParams, itsFields[i], _varIdx++));
                    else
                    {
                        var bAttr = itsFields[i].IsDefined(typeof(BoolModifiableParam), true);
                        if (bAttr)
                            fields.Add(new SerialisedModifiableBool(gParams, itsFields[i], _varIdx++));
                    }
                }
            }

            return fields;
        }

        /// <summary>
        /// Ignored outside custom mode. Finds the first container with a matching ContainerName
        /// and, within it, the first field with a matching tag. If that field is not a float
        /// wrapper, the write is dropped and the search stops. A later container with the same name
        /// is tried only when an earlier one has no field with that tag.
        /// </summary>
        public void SetFloatValue(string containerName, string valueName, float value)
        {
            if (!GameManagers.ModeManager.RequestCustomMode) return;

            foreach (var container in _originalContainers)
            {
                if (containerName.Equals(container.Key.ContainerName))
                {
                    foreach (var v in container.Value)
                    {
                        if (v.FieldNameTag.Equals(valueName))
                        {
                            if (v.GetType() == typeof(SerialisedModifiableFloat))
                            {
                                SerialisedModifiableFloat mf = (SerialisedModifiableFloat)v;
                                mf.Value = value;
                            }

                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Not gated by custom mode. Unlike the setter, it skips a matching tag whose wrapper has
        /// another type and keeps searching; it returns 0 when nothing matches.
        /// </summary>
        public float GetFloatValue(string containerName, string valueName)
        {
            foreach (var container in _originalContainers)
            {
                if (containerName.Equals(container.Key.ContainerName))
                {
                    foreach (var v in container.Value)
                    {
                        if (v.FieldNameTag.Equals(valueName) && v.GetType() == typeof(SerialisedModifiableFloat))
                        {
                            SerialisedModifiableFloat mf = (SerialisedModifiableFloat)v;
                            return mf.Value;
                        }
                    }
                }
            }

            return 0f;
        }

        /// <summary>
        /// Same lookup as SetFloatValue, but it writes only int wrappers.
        /// </summary>
        public void SetIntValue(string containerName, string valueName, int value)
        {
            if (!GameManagers.ModeManager.RequestCustomMode) return;

            foreach (var container in _originalContainers)
            {
                if (containerName.Equals(container.Key.ContainerName))
                {
                    foreach (var v in container.Value)
                    {
                        if (v.FieldNameTag.Equals(valueName))
                        {
                            if (v.GetType() == typeof(SerialisedModifiableInt))
                            {
                                SerialisedModifiableInt mi = (SerialisedModifiableInt)v;
                                mi.Value = value;
                            }

                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same search as GetFloatValue for int wrappers, returning 0 when nothing matches.
        /// </summary>
        public int GetIntValue(string containerName, string valueName)
        {
            foreach (var container in _originalContainers)
            {
                if (containerName.Equals(container.Key.ContainerName))
                {
                    foreach (var v in container.Value)
                    {
                        if (v.FieldNameTag.Equals(valueName) && v.GetType() == typeof(SerialisedModifiableInt))
                        {
                            SerialisedModifiableInt mi = (SerialisedModifiableInt)v;
                            return mi.Value;
                        }
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Same lookup as SetFloatValue, but it writes only bool wrappers.
        /// </summary>
        public void SetBoolValue(string containerName, string valueName, bool value)
        {
            if (!GameManagers.ModeManager.RequestCustomMode) return;

            foreach (var container in _originalContainers)
            {
                if (containerName.Equals(container.Key.ContainerName))
                {
                    foreach (var v in container.Value)
                    {
                        if (v.FieldNameTag.Equals(valueName))
                        {
                            if (v.GetType() == typeof(SerialisedModifiableBool))
                            {
                                SerialisedModifiableBool mb = (SerialisedModifiableBool)v;
                                mb.Value = value;
                            }

                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same search as GetFloatValue for bool wrappers, returning false when nothing matches.
        /// </summary>
        public bool GetBoolValue(string containerName, string valueName)
        {
            foreach (var container in _originalContainers)
            {
                if (containerName.Equals(container.Key.ContainerName))
                {
                    foreach (var v in container.Value)
                    {
                        if (v.FieldNameTag.Equals(valueName) && v.GetType() == typeof(SerialisedModifiableBool))
                        {
                            SerialisedModifiableBool mf = (SerialisedModifiableBool)v;
                            return mf.Value;
                        }
                    }
                }
            }

            return false;
        }

        #region Dev console

        [ConsoleCmd]
        public static void GenVar()
        {
            // Runs the collection on the current instance; the Set commands do nothing useful
            // until the collection exists.
            _instance.SeekParameters();
        }

        [ConsoleCmd]
        public static void OpenCusMenu()
        {
            UI.SimpleMenu<UI.CustomGameMenu>.Show();
        }

        [ConsoleCmd]
        public static void SetFloat(string containerName, string valueName, float value)
        {
            // Writes the value, then logs what reads back: the stored float, or 0 when no float
            // field with that tag exists.
            _instance.SetFloatValue(containerName, valueName, value);
            Debug.Log(_instance.GetFloatValue(containerName, valueName));
        }

        [ConsoleCmd]
        public static void SetInt(string containerName, string valueName, int value)
        {
            // Logs the int that reads back after the write, or 0 when nothing matched.
            _instance.SetIntValue(containerName, valueName, value);
            Debug.Log(_instance.GetIntValue(containerName, valueName));
        }

        [ConsoleCmd]
        public static void SetBool(string containerName, string valueName, bool value)
        {
            // Logs the bool that reads back after the write, or false when nothing matched.
            _instance.SetBoolValue(containerName, valueName, value);
            Debug.Log(_instance.GetBoolValue(containerName, valueName));
        }

        #endregion
    }
}
