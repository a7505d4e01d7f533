using System.Configuration;

namespace WinPE.Framework.Configuration
{
    /// <summary>
    /// Base for configuration collections of T; derived classes must override ElementName and
    /// GetElementKey to give the XML tag and a key.
    /// </summary>
    public abstract class GenericConfigurationElementCollection<T> : ConfigurationElementCollection where T : ConfigurationElement, new()
    {
        /// <summary>
        /// Gets or sets all the elements.
        /// </summary>
        /// <param name="xiIndex">The index of a specific element.</param>
        /// <returns>The element accessed by the index.</returns>
        public T this[int xiIndex]
        {
            get
            {
                return (T)BaseGet(xiIndex);
            }
            set
            {
                // Replaces any element already at that index, so the setter never adds a second
                // entry at one position.
                if (BaseGet(xiIndex) != null)
                {
                    BaseRemoveAt(xiIndex);
                }

                BaseAdd(xiIndex, value);
            }
        }

        /// <summary>
        /// Gets a specific element.
        /// </summary>
        /// <param name="xiId">The id of the element to retrieve.</param>
        /// <returns>The specific element.</returns>
        public new T this[string xiId]
        {
            get
            {
                return (T)BaseGet(xiId);
            }
        }

        /// <summary>
        /// Gets the collection of properties.
        /// </summary>
        protected override ConfigurationPropertyCollection Properties
        {
            // A fresh empty set each time; the collection declares no attributes of its own.
            get { return new ConfigurationPropertyCollection(); }
        }

        /// <summary>
        ///  Gets the collection of normal elements.
        /// </summary>
        public override ConfigurationElementCollectionType CollectionType
        {
            get
            {
                // BasicMap lets child elements appear directly by ElementName with no
                // add/remove/clear tags.
                return ConfigurationElementCollectionType.BasicMap;
            }
        }

        /// <summary>
        /// Gets the name of the child elements held in this collection.
        /// </summary>
        protected override string ElementName
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Creates a new element for this collection.
        /// </summary>
        /// <returns> The newly created element.</returns>
        protected override ConfigurationElement CreateNewElement()
        {
            return new T();
        }

        /// <summary>
        /// Gets the key of an element to be specified by derived classes.
        /// </summary>
        /// <param name="xiElement">The element whose key is to be returned.</param>
        /// <returns>The key of the element in this collection.</returns>
        protected override object GetElementKey(ConfigurationElement xiElement)
        {
            // Returns null here; derived classes must supply a real key or elements cannot be told
            // apart.
            return null;
        }


        /// <summary>
        /// Adds a specific element to the collection.
        /// </summary>
        /// <param name="xiItem">The element to add.</param>
        public void Add(T xiItem)
        {
            this.BaseAdd(xiItem);
        }

        /// <summary>
        /// Removes a specific element from the collection.
        /// </summary>
        /// <param name="xiItem">The element to remove.</param>
        public void Remove(T xiItem)
        {
            BaseRemove(xiItem);
        }

        /// <summary>
        /// Removes an element at a specific index.
        /// </summary>
        /// <param name="xiIndex">The index of the element to remove.</param>
        public void RemoveAt(int xiIndex)
        {
            BaseRemoveAt(xiIndex);
        }
    } // GenericConfigurationElementCollection
} // WinPE.Framework.Configuration
