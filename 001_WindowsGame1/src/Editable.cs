/*
 * Abstract base for objects the user can hover, select and drag. Subclasses supply hit testing and
 * the hovered and selected drawing. The base supplies defaults: no context items, empty cursor
 * text and no draggable points. Members marked Hidden are the ones the XAML save drops, so runtime
 * state such as selection and the owning city is not written to the file.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using WindowsGame1.CityXaml_1_0_7;
using WindowsGame1.MyUI;

namespace WindowsGame1
{
    /// <summary>
    ///  Something that a user can juggle with the mouse, and thus Edit
    /// </summary>
    public abstract class Editable
    {
        private bool _isSelected;

        /// <summary>
        /// Color is usually set in xaml file, which session is applied after instantiation, so don't put draw stuff in constructor
        /// </summary>
        public abstract void DrawHovered(VertexManager userVertices);

        public abstract void DrawSelected(VertexManager userVertices);

        public abstract HitTestResult HitTest(Ray mouseRay);

        protected Editable()
        {
        }

        protected Editable(City c)
        {
            City = c;
        }

        /// <summary>
        /// Nullable, so an object can exist before it is given an ID.
        /// </summary>
        public int? ID { get; set; }

        public virtual IEnumerable<IContextItem> ContextItems
        {
            // Builds a new empty list on each call. Overrides add menu entries.
            get { return new List<IContextItem>(); }
        }

        public virtual String CursorText
        {
            get { return ""; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsSelected
        {
            get {  return _isSelected; }
            set 
            {
                // Only selecting something that appears in the tree syncs the tree. Deselecting
                // leaves the tree as it is. The tree call happens before the field is set.
                if (value && this is IShowInTree asShowInTree)
                {
                    MyUIManager.Instance?.TreeSelect(this as IShowInTree);
                }
                _isSelected = value;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public City City
        {
            get;
            set;
        }

        /// <summary>
        /// Null unless a subclass overrides it.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual IEnumerable<EditPoint> DraggablePoints { get; }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool NeedsRedraw { get; set; }
    }
}
