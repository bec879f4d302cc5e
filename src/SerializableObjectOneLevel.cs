/*
 * Turns an arbitrary object into Unity-serializable fields and rebuilds it on demand. Serialize
 * records a null flag and the runtime type, then one of these: nothing for single-argument generic
 * collections, a reference for UnityEngine.Object, or a Base64 BinaryFormatter string for
 * [Serializable] types. Both constructors call it immediately. Object then runs Deserialize lazily
 * when the cached instance is missing, following the same branch order.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using UnityEngine;


namespace ZenneDor.SceneOptimizer
{

    [Serializable]
    public class SerializableObjectOneLevel
    {

        [SerializeField] public string Name;

        /// <summary>
        /// Has no SerializeField, so Unity does not persist it and it is null after reload until
        /// Object rebuilds it.
        /// </summary>
        protected object _object;
        [SerializeField] protected bool isNullObject;
        [SerializeField] protected SerializableType objectType;
        [SerializeField] protected UnityEngine.Object unityObject;
        [SerializeField] protected string serializedSystemObject;

        /// <summary>
        /// The branch order must match Serialize, or a value would be read from a field that was
        /// never written.
        /// </summary>
        protected virtual void Deserialize()
        {
            _object = null;

            if (isNullObject) return;

            if(objectType.type == null)
                throw new Exception("Could not deserialize object as it's type could no be deserialized!");

			var objType = objectType.type;

			// A List<int> holding 3 items comes back as a new empty List<int>, since Serialize
			// stores only its type.
			if(objType.IsGenericType && objType.GetGenericArguments().Length == 1 && typeof(ICollection<>).MakeGenericType(objType.GetGenericArguments()).IsAssignableFrom(objType))
            {
				_object = Activator.CreateInstance(objType);
				return;
			}
            if (typeof(UnityEngine.Object).IsAssignableFrom(objType))
            {
				_object = unityObject;
				return;
			}

            if (objType.IsSerializable)
            {
				_object = DeserializeFromString<object>(serializedSystemObject);
				return;
			}

			// Any other type gets a default-constructed instance, so its state is lost and it
			// needs a parameterless constructor.
			_object = Activator.CreateInstance(objType);
        }

		public SerializableObjectOneLevel(object srcObject, string name)
		{
			_object = srcObject;
			Name = name;
            Serialize();
		}

		/// <summary>
		/// Name stays null here, so a later failure warning prints an empty name.
		/// </summary>
		public SerializableObjectOneLevel(object srcObject)
		{
			_object = srcObject;
            Serialize();
		}

        protected static string SerializeToString<T>(T value)
        {
             // A null result here is treated by Serialize as a failure.
             if (value == null)
                 return null;

             BinaryFormatter bf = new BinaryFormatter();
             try
             {
                 using (MemoryStream stream = new MemoryStream())
                 {
                     bf.Serialize(stream, value);
                     stream.Flush();
                     return Convert.ToBase64String(stream.ToArray());
                 }
             } catch (System.Runtime.Serialization.SerializationException)
             {
                    PWDebug.LogWarning("Failed to serialize " + value.GetType());
                    return null;
             }           
        }

		public object Object
		{
			get
			{
				// A stored null keeps _object null, so Deserialize runs again on every access.
				if (_object == null)
					Deserialize();
				return _object;
			}
		}

        protected static T DeserializeFromString<T>(string data)
        {
             // Covers the string.Empty that Serialize writes before a failed or skipped
             // serialization.
             if (string.IsNullOrEmpty(data))
                 return default(T);

             BinaryFormatter bf = new BinaryFormatter();

             using (MemoryStream stream = new MemoryStream(Convert.FromBase64String(data)))
                 return (T)bf.Deserialize(stream);
        }

		protected virtual void Serialize()
		{
			// The assignment sets the null flag and leaves the other fields as they were.
			if (isNullObject = _object == null) return;

			unityObject = null;
			// Clears the results of any earlier Serialize call so stale data cannot be
			// deserialized.
			serializedSystemObject = string.Empty;

			objectType = new SerializableType(_object.GetType());

			if(_object.GetType().IsGenericType && _object.GetType().GetGenericArguments().Length == 1 && typeof(ICollection<>).MakeGenericType(_object.GetType().GetGenericArguments()).IsAssignableFrom(_object.GetType()))
				return;

			if (typeof(UnityEngine.Object).IsAssignableFrom(_object.GetType()))
				unityObject = (UnityEngine.Object) _object;
			else
			if(_object.GetType().IsSerializable)
			{
					 serializedSystemObject = SerializeToString(_object);
					 if(serializedSystemObject == null)
						PWDebug.LogWarning("Failed to serialize field name " + Name + "!");
			}
		}
    }
}
