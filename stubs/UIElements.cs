// Stand-in for Unity's UI Toolkit: a tree of elements whose fields send change events; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UIElements
{
    public enum DisplayStyle { Flex, None }

    public delegate void EventCallback<in T>(T evt);

    public class ChangeEvent<T>
    {
        public T previousValue, newValue;
    }

    public class Style
    {
        public DisplayStyle display;
    }

    public class VisualElement
    {
        readonly List<VisualElement> children = new();
        readonly List<Delegate> callbacks = new();
        public string name;
        public bool visible = true;
        public readonly Style style = new();
        public void Add(VisualElement child) => children.Add(child);
        public void Clear() => children.Clear();
        public void RegisterCallback<T>(EventCallback<T> callback) => callbacks.Add(callback);

        public T Q<T>(string name = null) where T : VisualElement =>
            children.Select(c => (name == null || c.name == name) && c is T match ? match : c.Q<T>(name)).FirstOrDefault(c => c != null);

        protected void Send<T>(T evt)
        {
            foreach (var callback in callbacks.OfType<EventCallback<T>>()) callback(evt);
        }
    }

    public class BaseField<T> : VisualElement
    {
        T current;

        public T value
        {
            get => current;
            // Sends a change event on every assignment, even of an unchanged value, unlike Unity,
            // which sends one only when the value changes.
            set => Send(new ChangeEvent<T> { previousValue = current, newValue = current = value });
        }
    }

    public class Toggle : BaseField<bool> { }
    public class IntegerField : BaseField<int> { }
    public class TextField : VisualElement { }
    public class ObjectField : VisualElement { }

    public class Label : VisualElement
    {
        public string text;
    }

    public class Button(Action clickEvent) : VisualElement
    {
        public string text;
        public event Action clicked = clickEvent;
        public void Click() => clicked?.Invoke();
    }
}
