// Stand-in for the Unity engine: GameObject, Component and Transform.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> _delen = new List<Component>();
        bool _actief = true;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            transform._object = this;
            _delen.Add(transform);
            Speellus.Voeg(this);
        }

        public Transform transform { get; }
        public GameObject gameObject => this;

        public bool activeSelf => _actief;
        public bool activeInHierarchy => _actief && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (value == _actief) return;
            Speellus.Verander(this, () => _actief = value);
        }

        public T AddComponent<T>() where T : Component
        {
            var deel = (T)Activator.CreateInstance(typeof(T), true);
            deel._object = this;
            _delen.Add(deel);
            if (deel is Behaviour b && activeInHierarchy) Speellus.Activeer(b);
            return deel;
        }

        public T GetComponent<T>()
        {
            foreach (var d in _delen) if (d is T t && !d._vernietigd) return t;
            return default;
        }

        // Components on this object and its children, skipping inactive objects.
        public T[] GetComponentsInChildren<T>()
        {
            var lijst = new List<T>();
            Verzamel(this, lijst);
            return lijst.ToArray();
        }

        static void Verzamel<T>(GameObject go, List<T> lijst)
        {
            if (!go.activeInHierarchy) return;
            foreach (var d in go._delen) if (d is T t && !d._vernietigd) lijst.Add(t);
            foreach (var kind in go.transform._kinderen) Verzamel(kind.gameObject, lijst);
        }
    }

    public class Component : Object
    {
        internal GameObject _object;

        public GameObject gameObject => _object;
        public Transform transform => _object.transform;

        public T GetComponent<T>() => _object.GetComponent<T>();
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> _kinderen = new List<Transform>();
        Transform _ouder;
        Vector3 _plek;
        Quaternion _draai = Quaternion.identity;

        internal Transform() { }

        public Transform parent => _ouder;

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 plek = position;
            Quaternion draai = rotation;
            Speellus.Verander(gameObject, () =>
            {
                _ouder?._kinderen.Remove(this);
                _ouder = p;
                p?._kinderen.Add(this);
            });
            if (worldPositionStays) SetPositionAndRotation(plek, draai);
        }

        public Vector3 position
        {
            // Parent scale is left out here, since this stub's Transform keeps none. Unity also
            // applies each parent's scale to the local position.
            get => _ouder == null ? _plek : _ouder.position + _ouder.rotation * _plek;
            set => _plek = _ouder == null ? value : Quaternion.Omgekeerd(_ouder.rotation) * (value - _ouder.position);
        }

        public Quaternion rotation
        {
            get => _ouder == null ? _draai : _ouder.rotation * _draai;
            set => _draai = _ouder == null ? value : Quaternion.Omgekeerd(_ouder.rotation) * value;
        }

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        public Vector3 forward => rotation * new Vector3(0f, 0f, 1f);
        public Vector3 right => rotation * new Vector3(1f, 0f, 0f);
        public Vector3 up => rotation * new Vector3(0f, 1f, 0f);

        public IEnumerator GetEnumerator() => _kinderen.ToArray().GetEnumerator();
    }
}
