/*
 * Wraps one reflected bool field of a modifiable container so it can be edited and reverted while
 * the container's own field stays unchanged. The constructor needs a BoolModifiableParam on the
 * field, else it yields an invalid entry with id -1 and a null host. Reads prefer the container's
 * shallow copy; writes always go to it, creating it on first write.
 */
using System.Reflection;
using UnityEngine;


namespace TalviNix.CustomParameters
{
    public struct SerialisedModifiableBool : ISerialisedModifiableParam
    {
        private IModifiableContainer _hostContainer;
        private string _fieldName;
        private FieldInfo _fieldInfo;
        private bool _originalValue;
        private bool _clientSensitive;

        /// <summary>
        /// Caller-supplied id; -1 marks an entry whose field had no BoolModifiableParam, and the
        /// equality operators treat it as never equal.
        /// </summary>
        private int _id;

        public bool Value
        {
            get
            {
                if (_hostContainer.GetShallowCopy() == null)
                    return (bool)_fieldInfo.GetValue(_hostContainer);
                else
                    return (bool)_fieldInfo.GetValue(_hostContainer.GetShallowCopy());
            }

            set
            {
                bool newValue = false;
                newValue = value;

                // On a host that is not itself a copy, the first write creates the shallow copy,
                // so this setter never writes the host's own field.
                if (!_hostContainer.IsCopy)
                {
                    if(_hostContainer.GetShallowCopy() != null)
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

        public bool OriginalValue { get { return _originalValue; } }
        public bool ClientSensitive { get { return _clientSensitive; } }

        public SerialisedModifiableBool(IModifiableContainer container, FieldInfo info, int assignmentID)
        {
            foreach (var v in info.GetCustomAttributes(true))
            {
                var c = v as BoolModifiableParam;
                if (c != null)
                {
                    _hostContainer = container;
                    _fieldName = c.TagName;
                    _fieldInfo = info;
                    // The original is read from the container itself, not from any shallow copy it
                    // may already hold.
                    _originalValue = (bool)_fieldInfo.GetValue(container);

                    _id = assignmentID;
                    _clientSensitive = c.ClientSensitive;
                    return;
                }
            }

            //Couldn't find the tag, return invalid
            _id = -1;
            _hostContainer = null;
            // The container must still be non-null here, since its name goes into the placeholder
            // tag.
            _fieldName = "Invalid field name from " + container.ContainerName;
            _fieldInfo = info;
            _originalValue = false;
            _clientSensitive = false;
            return;
        }

        public int Id { get { return _id; } }
        public string FieldNameTag { get { return _fieldName; } }
        public bool IsModified { get { return Value != _originalValue; } }
        public string HostNameTag { get { return _hostContainer.ContainerName; } }
        public IModifiableContainer WorkContainer { get { return _hostContainer.GetShallowCopy() ?? _hostContainer; } }

        public void RevertToOriginal()
        {
            // Goes through the Value setter, so reverting also creates a shallow copy if none
            // exists yet.
            Value = _originalValue;
        }

        public static bool operator ==(SerialisedModifiableBool lhs, SerialisedModifiableBool rhs)
        {
            // An invalid id on either side makes both == and != return false.
            if (lhs.Id == -1 || rhs.Id == -1)
                return false;
            else
                return (lhs.Id == rhs.Id);
        }

        public static bool operator !=(SerialisedModifiableBool lhs, SerialisedModifiableBool rhs)
        {
            if (lhs.Id == -1 || rhs.Id == -1)
                return false;
            else
                return !(lhs.Id == rhs.Id);
        }

        public override bool Equals(object obj)
        {
            // ValueType equality compares all fields, so Equals can differ from ==, which looks
            // only at Id.
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
