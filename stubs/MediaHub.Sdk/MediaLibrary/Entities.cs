// Stand-in for the host's media library entities: an in-memory store that keeps, queries, adds,
// deletes and saves faces, persons, files, folders, drives and face groups, and tracks their changes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Nero.Framework.MediaLibrary
{
    public sealed class Modification
    {
        public Modification(object oldValue, object newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public object OldValue { get; private set; }
        public object NewValue { get; private set; }
    }

    public sealed class ModifiedEntity<T>
    {
        public ModifiedEntity(T entity, IDictionary<string, Modification> modifications)
        {
            Entity = entity;
            Modifications = modifications;
        }

        public T Entity { get; private set; }
        public IDictionary<string, Modification> Modifications { get; private set; }
    }

    /// <summary>An entity's values, with those it had when it was last saved.</summary>
    public abstract class EntityObject
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();
        private Dictionary<string, object> saved;

        /// <summary>The tables the entity was added to.</summary>
        internal Entities Owner { get; set; }

        internal bool IsSaved
        {
            get { return saved != null; }
        }

        protected T Get<T>(string name)
        {
            object value;
            return values.TryGetValue(name, out value) && value != null ? (T)value : default(T);
        }

        protected void Set(string name, object value)
        {
            values[name] = value;
        }

        internal Dictionary<string, Modification> AcceptChanges()
        {
            var modifications = new Dictionary<string, Modification>();
            if (saved != null)
            {
                foreach (var pair in values)
                {
                    object old;
                    saved.TryGetValue(pair.Key, out old);
                    if (!Equals(old, pair.Value))
                    {
                        modifications.Add(pair.Key, new Modification(old, pair.Value));
                    }
                }
            }

            saved = new Dictionary<string, object>(values);
            return modifications;
        }
    }

    /// <summary>The media library's tables.</summary>
    public sealed class Entities
    {
        private readonly Dictionary<Type, IList> tables = new Dictionary<Type, IList>();
        private readonly List<EntityObject> deleted = new List<EntityObject>();
        private long nextKey = 1;

        internal Entities(MediaLibrary mediaLibrary)
        {
            MediaLibrary = mediaLibrary;
        }

        public MediaLibrary MediaLibrary { get; private set; }

        public EntitySet<Face> Face { get { return Query<Face>(); } }
        public EntitySet<Person> Person { get { return Query<Person>(); } }
        public EntitySet<File> File { get { return Query<File>(); } }
        public EntitySet<Folder> Folder { get { return Query<Folder>(); } }
        public EntitySet<Drive> Drive { get { return Query<Drive>(); } }
        public EntitySet<FaceGroup> FaceGroup { get { return Query<FaceGroup>(); } }
        public EntitySet<FaceGroupPerson> FaceGroupPerson { get { return Query<FaceGroupPerson>(); } }

        public void AddToFace(Face face) { Add(face, key => face.PKFace = key); }
        public void AddToPerson(Person person) { Add(person, key => person.PKPerson = key); }
        public void AddToFile(File file) { Add(file, key => file.PKFile = key); }
        public void AddToFolder(Folder folder) { Add(folder, key => folder.PKFolder = key); }
        public void AddToDrive(Drive drive) { Add(drive, key => drive.PKDrive = key); }
        public void AddToFaceGroup(FaceGroup group) { Add(group, key => group.PKGroup = key); }
        public void AddToFaceGroupPerson(FaceGroupPerson groupPerson) { Add(groupPerson, key => groupPerson.PKGroupPerson = key); }

        public void DeleteObject(object entity)
        {
            var item = (EntityObject)entity;
            if (Table(item.GetType()).Contains(item))
            {
                Table(item.GetType()).Remove(item);
                deleted.Add(item);

                // a person's or a group's group rows are deleted with it
                var person = item as Person;
                var group = item as FaceGroup;
                foreach (var row in FaceGroupPerson.Where(row => (person != null && row.FKPerson == person.PKPerson) || (group != null && row.FKGroup == group.PKGroup)).ToList())
                {
                    DeleteObject(row);
                }
            }
        }

        internal ChangeSet AcceptChanges()
        {
            var changes = new ChangeSet();
            foreach (var item in deleted.Where(item => item.IsSaved))
            {
                changes.Deleted.Add(item);
            }

            deleted.Clear();
            foreach (var item in tables.Values.SelectMany(table => table.Cast<EntityObject>()).ToList())
            {
                var wasSaved = item.IsSaved;
                var modifications = item.AcceptChanges();
                if (!wasSaved)
                {
                    changes.Added.Add(item);
                }
                else if (modifications.Count > 0)
                {
                    changes.Modified.Add(item, modifications);
                }
            }

            return changes;
        }

        private void Add(EntityObject entity, Action<long> setKey)
        {
            setKey(nextKey++);
            entity.Owner = this;
            Table(entity.GetType()).Add(entity);
        }

        private IList Table(Type type)
        {
            IList table;
            if (!tables.TryGetValue(type, out table))
            {
                table = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(type));
                tables.Add(type, table);
            }

            return table;
        }

        private EntitySet<T> Query<T>()
        {
            return new EntitySet<T>(this, (List<T>)Table(typeof(T)));
        }
    }

    /// <summary>One table, queried through LINQ; each enumeration reads a copy, so the table may change meanwhile.</summary>
    public sealed class EntitySet<T> : IQueryable<T>
    {
        private readonly Entities entities;
        private readonly List<T> table;
        private readonly IQueryable<T> query;

        internal EntitySet(Entities entities, List<T> table)
        {
            this.entities = entities;
            this.table = table;
            query = Read().AsQueryable();
        }

        public Type ElementType { get { return query.ElementType; } }
        public System.Linq.Expressions.Expression Expression { get { return query.Expression; } }
        public IQueryProvider Provider { get { return query.Provider; } }

        public void DeleteObject(T entity)
        {
            entities.DeleteObject(entity);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return query.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private IEnumerable<T> Read()
        {
            foreach (var item in table.ToList())
            {
                yield return item;
            }
        }
    }

    internal sealed class ChangeSet
    {
        public readonly List<EntityObject> Added = new List<EntityObject>();
        public readonly Dictionary<EntityObject, Dictionary<string, Modification>> Modified = new Dictionary<EntityObject, Dictionary<string, Modification>>();
        public readonly List<EntityObject> Deleted = new List<EntityObject>();
    }
}
