/*
 * Keeps a group of child Meta items whose visibility follows a selected tuple, and copies itself
 * with a rebuilt child list. A selection reaches UpdateStatus in one of two ways.
 * SelectionChangedCommand stores the tuple in CurrentSelected first, while the cached ICommand
 * only re-evaluates the stored one. UpdateStatus then sets IsVisibleChild and each named child's
 * IsVisible from CurrentSelected, so the tuple must be stored before visibility is recomputed.
 */
namespace MotorDatabaseLib.SharedMotor
{
    using System;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Windows.Input;
    using System.ComponentModel;
    using System.Threading.Tasks;
    using System.Collections.ObjectModel;
    using Newtonsoft.Json;
    using System.Runtime.Serialization;

    [DataContract]
    public class ByteMeta : Meta
    {
        /// <summary>
        /// Created on the first read of SelectedChangedCommand and reused afterwards, so every
        /// binding gets the same command instance.
        /// </summary>
        private RelayCommand _SelectedChangedCommand = null;

        /// <summary>
        /// Starts null; UpdateStatus sets it to true or false only when Child has at least one
        /// item.
        /// </summary>
        private Nullable<bool> _IsVisibleChild = null;
        public Nullable<bool> IsVisibleChild
        {
            get
            {
                return _IsVisibleChild;
            }

            set
            {
                _IsVisibleChild = value;
                OnPropertyChanged("IsVisibleChild");
            }

        }

        public override object Clone()
        {
            // With no children a shallow MemberwiseClone is returned. Otherwise a new instance of
            // the runtime type is filled property by property, matching descriptors by name, so
            // derived types keep their own properties.
            if (Child?.Count > 0)
            {
                ByteMeta meta = (ByteMeta)Activator.CreateInstance(GetType());
                // Pairs each source property with the target property of the same name. Ghost is
                // skipped and keeps the new instance's default. Every other value, Items included,
                // is assigned by reference and so is shared with the original.
                foreach(PropertyDescriptor item in TypeDescriptor.GetProperties(this))
                {
                    foreach(PropertyDescriptor innerItem in TypeDescriptor.GetProperties(meta))
                    {
                        if(item.Name == innerItem.Name)
                        {
                            if(innerItem.Name == "Child")
                            {
                                ObservableCollection<Meta> cellMeta = new ObservableCollection<Meta>();
                                // Only children whose runtime type name is exactly TextMeta or
                                // ByteMeta go into the new list. Each copy is a fresh instance
                                // filled by name from the child's properties, so its own
                                // collections still point at the child's.
                                Child?.ToList().ForEach(c => 
                                {
                                    if(c?.GetType().Name == "TextMeta")
                                    {
                                        TextMeta t = new TextMeta();
                                        foreach(PropertyDescriptor t1 in TypeDescriptor.GetProperties(c))
                                        {
                                            foreach(PropertyDescriptor t2 in TypeDescriptor.GetProperties(t))
                                            {
                                                if(t1.Name == t2.Name)
                                                    t2.SetValue(t, t1.GetValue(c));
                                            }
                                        }
                                        cellMeta.Add(t);
                                    }
                                    else if(c?.GetType().Name == "ByteMeta")
                                    {
                                        ByteMeta b = new ByteMeta();
                                        foreach (PropertyDescriptor b1 in TypeDescriptor.GetProperties(c))
                                        {
                                            foreach (PropertyDescriptor b2 in TypeDescriptor.GetProperties(b))
                                            {
                                                if (b1.Name == b2.Name)
                                                    b2.SetValue(b, b1.GetValue(c));
                                            }
                                        }
                                        cellMeta.Add(b);
                                    }
                                });
                                innerItem.SetValue(meta,cellMeta);
                            }
                            else if (innerItem.Name == "Ghost")
                            {
                                continue;
                            }
                            else
                            {
                                innerItem.SetValue(meta, item.GetValue(this));
                            }
                        }                   
                    }
                }
                return meta;
            }
            else
            {
                // The clone shares Items and the Child reference with the original.
                return MemberwiseClone();
            }
        }
        public ByteMeta()
        {
            ThisType = GetType();
            ThisTypeName = GetType().Name;
        }

        /// <summary>
        /// Only the first child's GroupLayoutName decides IsVisibleChild. The == true turns a null
        /// CurrentSelected into false, so with nothing selected IsVisibleChild and every named
        /// child's IsVisible become false. Children without a ChildHeaderName are left as they are.
        /// </summary>
        public virtual void UpdateStatus()
        {
            if (Child?.Count > 0)
            {
                IsVisibleChild = CurrentSelected?.Item2.Contains(Child[0].GroupLayoutName) == true;
                Child?.Where(b =>  b?.ChildHeaderName != null)
                .ToList()
                .ForEach(b => 
                {
                    b.IsVisible = CurrentSelected?.Item2.Contains(b?.ChildHeaderName) == true;
                });              
            }
        }
        public override async Task<bool> SelectionChangedCommand(Tuple<int,string,string> obj)
        {

            // A null selection returns false and leaves CurrentSelected and visibility untouched.
            if(obj == null) return await Task.FromResult(false);
            if(CurrentSelected != obj)
            {
                CurrentSelected = obj;
            }
            // Runs even when the same tuple is passed again, so visibility is recomputed on every
            // call; the returned task is already complete.
            UpdateStatus();
            return await Task.FromResult(true);
        }
        public ICommand SelectedChangedCommand
        {
            get
            {
                return this._SelectedChangedCommand ?? (_SelectedChangedCommand = new RelayCommand(async x =>
                {
                    // The argument only guards against null; visibility is recomputed from the
                    // stored CurrentSelected, not from the argument.
                    if (x == null) return;
                    UpdateStatus();
                }));
            }
        }

        /// <summary>
        /// Starts as an empty collection. Replacing it through the setter notifies, while adding to
        /// it raises only the collection's own change events.
        /// </summary>
        private ObservableCollection<Tuple<int,string,string>> _Items = new ObservableCollection<Tuple<int, string, string>>();
        public ObservableCollection<Tuple<int, string, string>> Items
        {
            get
            {
                return _Items;
            }

            set
            {
                _Items = value;
                OnPropertyChanged("Items");
            }
        }
    }

}
