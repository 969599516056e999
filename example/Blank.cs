using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

// Blank placeholders for the objects and art a scene's scripts expect (the example builds scenes in code).
static class Blank
{
    public static GameObject Make(string name, Transform parent, params Type[] components)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.parent = parent;
        foreach (var t in components) go.AddComponent(t);
        return go;
    }

    // Fills every null public (or [SerializeField]) reference field of c with a placeholder;
    // arrays are left alone unless named in `arrays`, which sizes them and fills their elements.
    public static T Fill<T>(T c, params (string field, int length)[] arrays) where T : Component => Fill(c, c.transform, arrays);

    // The same for a component or a plain [Serializable] object: placeholders become children of `at`.
    public static T Fill<T>(T o, Transform at, params (string field, int length)[] arrays) where T : class
    {
        foreach (var f in o.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
        {
            if (!f.IsPublic && !f.GetCustomAttributes().Any(a => a.GetType().Name == "SerializeField")) continue;
            var sized = arrays.FirstOrDefault(a => a.field == f.Name);
            if (f.FieldType.IsArray && sized.field != null)
            {
                var et = f.FieldType.GetElementType();
                var arr = Array.CreateInstance(et, sized.length);
                for (int i = 0; i < arr.Length; i++) arr.SetValue(Placeholder(et, f.Name + i, at), i);
                f.SetValue(o, arr);
            }
            else if (!f.FieldType.IsArray && f.GetValue(o) == null) f.SetValue(o, Placeholder(f.FieldType, f.Name, at));
        }
        return o;
    }

    // A blank GameObject/Component (a new child of `parent` named `name`), engine object or
    // [Serializable] object (filled under a new child); null for anything else.
    public static object Placeholder(Type t, string name, Transform parent)
    {
        if (t == typeof(GameObject)) return Make(name, parent);
        if (t == typeof(Transform)) return Make(name, parent).transform;
        if (typeof(Component).IsAssignableFrom(t)) return t.IsAbstract ? null : Make(name, parent, t).GetComponent(t);
        var ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
        if (t.IsAbstract || ctor == null) return null;
        if (typeof(Object).IsAssignableFrom(t))
        {
            var o = (Object)ctor.Invoke(null);
            o.name = name;
            return o;
        }
        return t.IsDefined(typeof(SerializableAttribute), false) && t.IsClass && t.Assembly != typeof(object).Assembly ? Fill(ctor.Invoke(null), Make(name, parent).transform) : null;
    }

    public static AnimationClip Clip(string name, float length, params (float time, string function, object arg)[] events)
    {
        var clip = new AnimationClip { name = name, length = length };
        foreach (var (time, function, arg) in events)
        {
            var e = new AnimationEvent { time = time, functionName = function };
            if (arg is int i) e.intParameter = i;
            else if (arg is float fl) e.floatParameter = fl;
            else if (arg is string s) e.stringParameter = s;
            clip.AddEvent(e);
        }
        return clip;
    }
}
