// Stand-in for NData's view-model side (namespace EZData): Context resolving dotted paths to
// properties, collections and commands, Property<T> with change notice, and Collection<T>.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace EZData
{
    public class Property<T>
    {
        T value;

        public event NotifyPropertyChanged OnChange;

        public T GetValue()
        {
            return value;
        }

        public void SetValue(T newValue)
        {
            var changed = !EqualityComparer<T>.Default.Equals(value, newValue);
            value = newValue;
            if (changed && OnChange != null) OnChange();
        }
    }

    public abstract class Collection
    {
        public event ItemInsertDelegate OnItemInsert;
        public event ItemsClearDelegate OnItemsClear;

        public abstract int Count { get; }

        public abstract Context GetBaseItem(int index);

        protected void RaiseInsert(int position, Context item)
        {
            if (OnItemInsert != null) OnItemInsert(position, item);
        }

        protected void RaiseClear()
        {
            if (OnItemsClear != null) OnItemsClear();
        }
    }

    public class Collection<T> : Collection where T : Context
    {
        readonly List<T> items = new List<T>();

        /// <summary>
        /// autoSelect is ignored and this stub keeps no selected item, unlike NData's Collection,
        /// which tracks a selected item and can select one as items are added.
        /// </summary>
        public Collection(bool autoSelect)
        {
        }

        public override int Count { get { return items.Count; } }

        public override Context GetBaseItem(int index)
        {
            return items[index];
        }

        public T GetItem(int index)
        {
            return items[index];
        }

        public void Add(T item)
        {
            items.Add(item);
            RaiseInsert(items.Count - 1, item);
        }

        public void Clear()
        {
            items.Clear();
            RaiseClear();
        }
    }

    /// <summary>A view model. Paths are dotted names from here: "WinView.Star1Value" is the
    /// Star1ValueProperty of the WinView member, "Dividers.0.Text" goes through a collection's
    /// item, "StartLevelView.Play" is a command.</summary>
    public class Context : IContext
    {
        public Property<T> FindProperty<T>(string path, IBinding binding)
        {
            return FindMember(path, "Property") as Property<T>;
        }

        public Property<int> FindEnumProperty(string path, IBinding binding)
        {
            return FindProperty<int>(path, binding);
        }

        public Collection FindCollection(string path, IBinding binding)
        {
            return FindMember(path, string.Empty) as Collection;
        }

        public Delegate FindCommand(string path, IBinding binding)
        {
            var at = path.LastIndexOf('.');
            var target = at < 0 ? this : Walk(path.Substring(0, at));
            var name = path.Substring(at + 1);
            var method = target == null ? null : target.GetType().GetMethod(name, Type.EmptyTypes);
            return method == null ? null : Delegate.CreateDelegate(typeof(Command), target, method);
        }

        object FindMember(string path, string suffix)
        {
            var at = path.LastIndexOf('.');
            var target = at < 0 ? this : Walk(path.Substring(0, at));
            var member = target == null ? null : target.GetType().GetProperty(path.Substring(at + 1) + suffix);
            return member == null ? null : member.GetValue(target);
        }

        object Walk(string path)
        {
            object current = this;
            foreach (var part in path.Split('.'))
            {
                if (current == null) return null;
                if (current is Collection collection && int.TryParse(part, out var index))
                {
                    current = index < collection.Count ? collection.GetBaseItem(index) : null;
                    continue;
                }
                var member = current.GetType().GetProperty(part, BindingFlags.Public | BindingFlags.Instance);
                current = member == null ? null : member.GetValue(current);
            }
            return current;
        }
    }
}
