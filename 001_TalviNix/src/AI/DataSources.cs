/*
 * Binds serialized references to typed value getters. A Data holds a Unity object and an id. Setup
 * casts the object to IDataSource and asks it for a Func<T> for that id, and Get calls that
 * function. The DataMethod attribute tags methods with a label and an id. The Serializable
 * subclasses fix T so the editor can store each kind.
 */
using System;
using UnityEngine;

namespace TalviNix.AI
{
    [AttributeUsage(AttributeTargets.Method)]
    public class DataMethod : Attribute
    {
        public string Label { get; set; }
        public int Id { get; set; }


        public DataMethod(string label, int id)
        {
            Label = label;
            Id = id;
        }
    }


    public class DataSources
    {
        public static void Setup()
        {
        }
    }


    public class Data
    {
        public UnityEngine.Object @object;
        public int dataId;

        protected IDataSource _dataSource;

        public virtual void Setup()
        {
            // This gives null when the object does not implement IDataSource, and the generic
            // Setup then calls GetSource on that null.
            _dataSource = @object as IDataSource;
        }
    }

    public class Data<T> : Data
    {
        private Func<T> _dataFunc;

        public override void Setup()
        {
            base.Setup();
            _dataFunc = _dataSource.GetSource<T>(dataId);
        }

        /// <summary>
        /// Setup must run first, because _dataFunc stays null until then.
        /// </summary>
        public T Get()
        {
            return _dataFunc();
        }
    }

    [Serializable]
    public class DataFloat : Data<float>
    {
    }

    [Serializable]
    public class DataInt : Data<int>
    {
    }

    [Serializable]
    public class DataBool : Data<bool>
    {
    }

    [Serializable]
    public class DataVector3 : Data<Vector3>
    {
    }
}
