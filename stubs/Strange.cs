// Stand-in for StrangeIoC: signals, the Inject attribute, a view that is injected from the
// first context when it wakes, and a context whose plain binder injects [Inject] properties by
// type, one instance a binding.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

[AttributeUsage(AttributeTargets.Property)]
public class Inject : Attribute { }

namespace strange.extensions.signal.impl
{
	public class Signal
	{
		List<Action> mListeners = new List<Action>();
		public void AddListener(Action callback) { if (!mListeners.Contains(callback)) mListeners.Add(callback); }
		public void RemoveListener(Action callback) { mListeners.Remove(callback); }
		public void Dispatch() { foreach (var l in mListeners.ToList()) l(); }
	}

	public class Signal<T>
	{
		List<Action<T>> mListeners = new List<Action<T>>();
		public void AddListener(Action<T> callback) { if (!mListeners.Contains(callback)) mListeners.Add(callback); }
		public void RemoveListener(Action<T> callback) { mListeners.Remove(callback); }
		public void Dispatch(T a) { foreach (var l in mListeners.ToList()) l(a); }
	}

	public class Signal<T, U>
	{
		List<Action<T, U>> mListeners = new List<Action<T, U>>();
		public void AddListener(Action<T, U> callback) { if (!mListeners.Contains(callback)) mListeners.Add(callback); }
		public void RemoveListener(Action<T, U> callback) { mListeners.Remove(callback); }
		public void Dispatch(T a, U b) { foreach (var l in mListeners.ToList()) l(a, b); }
	}
}

namespace strange.extensions.injector.impl
{
	public class InjectionBinder
	{
		Dictionary<Type, object> mBindings = new Dictionary<Type, object>();

		public T Bind<T>(T instance) { mBindings[typeof(T)] = instance; return instance; }
		public T GetInstance<T>() { object o; return mBindings.TryGetValue(typeof(T), out o) ? (T)o : default(T); }

		/// <summary>Sets every [Inject] property of the target from the binding of its type.</summary>
		public void Inject(object target)
		{
			for (var t = target.GetType(); t != null; t = t.BaseType)
				foreach (var p in t.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (p.GetCustomAttribute<global::Inject>() == null) continue;
					object value;
					if (mBindings.TryGetValue(p.PropertyType, out value)) p.SetValue(target, value);
					else Debug.LogError("No binding for " + p.PropertyType.Name + " in " + target.GetType().Name);
				}
		}

		public void InjectAll() { foreach (var v in mBindings.Values.Distinct().ToList()) Inject(v); }
	}
}

namespace strange.extensions.context.impl
{
	using strange.extensions.injector.impl;

	public class ContextView : MonoBehaviour
	{
		public Context context;
	}

	public class Context
	{
		public static Context firstContext;
		public InjectionBinder injectionBinder = new InjectionBinder();
		public ContextView contextView;

		static Context() { Host.Resetting += () => firstContext = null; }

		public Context(ContextView view)
		{
			contextView = view;
			firstContext = this;
			view.context = this;
			mapBindings();
			injectionBinder.InjectAll();
		}

		protected virtual void mapBindings() { }
	}
}

namespace strange.extensions.mediation.impl
{
	using strange.extensions.context.impl;

	public class View : MonoBehaviour
	{
		protected virtual void Awake()
		{
			if (Context.firstContext != null) Context.firstContext.injectionBinder.Inject(this);
		}
		protected virtual void Start() { }
		protected virtual void OnDestroy() { }
	}
}

// Nothing of these two is called; a namespace shows in a built library only through a type in
// it, so each holds one internal marker.
namespace strange.extensions.command.api { internal static class Namespace { } }
namespace strange.extensions.dispatcher.eventdispatcher.api { internal static class Namespace { } }
