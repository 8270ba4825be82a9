/*
 * Wraps one reflected int field of a modifiable container, with float bounds and step taken from
 * its IntModifiableParam attribute. Reads prefer the container's shallow copy; writes are clamped,
 * cast back to int and stored only in that copy, created on the first write, leaving the
 * container's own field at the value captured for IsModified and RevertToOriginal. A field without
 * the attribute gives an invalid entry with id -1.
 */
using System.Reflection;
using UnityEngine;


namespace TalviNix.CustomParameters
{
    public struct SerialisedModifiableInt : ISerialisedModifiableParam
    {
        private IModifiableContainer _hostContainer;
        private string _fieldName;
        private FieldInfo _fieldInfo;
        private int _originalValue;
        /// <summary>
        /// Bounds and step are floats even though the field is an int; the setter clamps in float
        /// and then casts.
        /// </summary>
        private float _maxValue;
        private float _minValue;
        private float _increment;

        private int _id;
        private bool _clientSensitive;

        public int Value
        {
            get
            {
                if (_hostContainer.GetShallowCopy() == null)
                    return (int)_fieldInfo.GetValue(_hostContainer);
                else
                    return (int)_fieldInfo.GetValue(_hostContainer.GetShallowCopy());
            }

            set
            {
                int newValue = 0;
                // The clamped float is cast, which truncates toward zero: with min 0 and max 5.5,
                // setting 7 gives 5.5 and stores 5.
                newValue = (int)Mathf.Clamp(value, _minValue, _maxValue);

                // On a non-copy host the first write creates the shallow copy; the host's own
                // field is not written by this setter.
                if (!_hostContainer.IsCopy)
                {
                    if (_hostContainer.GetShallowCopy() != null)
                    {
                        _fieldInfo.SetValue(_hostContainer.GetShallowCopy(), newValue);
                    }
                    else
                    {
                        _hostContainer.CreateShallowCopy();
                        _fieldInfo.SetValue(_hostContainer.GetShallowCopy(), newValue);
                    }

                }
                else
                {
                    _fieldInfo.SetValue(_hostContainer.GetShallowCopy(), newValue);
                }
            }
        }
        public IModifiableContainer WorkContainer { get { return _hostContainer.GetShallowCopy() ?? _hostContainer; } }
        public int OriginalValue { get { return _originalValue; } }
        public bool ClientSensitive { get { return _clientSensitive; } }
        public float MaxValue { get { return _maxValue; } }
        public float MinValue { get { return _minValue; } }
        public float Increment { get { return _increment; } }
        public int Id { get { return _id; } }


        public SerialisedModifiableInt(IModifiableContainer container, FieldInfo info, int assignmentID)
        {
            foreach (var v in info.GetCustomAttributes(true))
            {
                var c = v as IntModifiableParam;
                if (c != null)
                {
                    _hostContainer = container;
                    _fieldName = c.TagName;
                    _fieldInfo = info;
                    // The original is read from the container itself, so an existing shallow copy
                    // does not affect it, and it is not clamped.
                    _originalValue = (int)_fieldInfo.GetValue(container);
                    _minValue = c.MinVal;
                    _maxValue = c.MaxVal;
                    _increment = c.Stepping;
                    _id = assignmentID;
                    _clientSensitive = c.ClientSensitive;
                    return;
                }
            }

            //Couldn't find the tag, return invalid
            _hostContainer = null;
            // The container must be non-null even for an invalid entry, as its name builds the
            // placeholder tag.
            _fieldName = "Invalid field name from " + container.ContainerName;
            _fieldInfo = info;
            _originalValue = 0;
            _maxValue = 0;
            _minValue = 0;
            _increment = 0;
            _id = -1;
            _clientSensitive = false;
            return;
        }

        public string FieldNameTag { get { return _fieldName; } }
        public bool IsModified { get { return Value != _originalValue; } }
        public string HostNameTag { get { return _hostContainer.ContainerName; } }

        public void RevertToOriginal()
        {
            // Reverting goes through the setter, so an original outside the bounds comes back
            // clamped.
            Value = _originalValue;
        }

        public static bool operator ==(SerialisedModifiableInt lhs, SerialisedModifiableInt rhs)
        {
            // Equality is by Id only; an invalid id on either side makes both == and != false.
            if (lhs.Id == -1 || rhs.Id == -1)
                return false;
            else
                return (lhs.Id == rhs.Id);
        }

        public static bool operator !=(SerialisedModifiableInt lhs, SerialisedModifiableInt rhs)
        {
            if (lhs.Id == -1 || rhs.Id == -1)
                return false;
            else
                return !(lhs.Id == rhs.Id);
        }

        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
