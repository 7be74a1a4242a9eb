/*
 * A user control base that holds four dependency properties for one schema item: the fields that
 * can be picked, the picked field, a caption and a command that removes the item. The class has no
 * logic of its own. Values are kept in the WPF property system, not in backing fields, so
 * bindings, styles and templates can set and observe them.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telrirex.Data.Shared;
using Telrirex;

namespace TalbeTia.UI.Controls
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public class SchemaItemControlBase : UserControl
    {
        #region constructor

        public SchemaItemControlBase()
        {
        }

        #endregion constructor

        #region dependencyProperties

        [Bindable(true)]
        public IEnumerable<ISelectableSchemaObject> AvailableFields
        {
            // None of the four registrations gives metadata, so the default is null, and the
            // getter returns null until a value is set or bound.
            get { return GetValue(AvailableFieldsProperty) as IEnumerable<ISelectableSchemaObject>; }
            set { SetValue(AvailableFieldsProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="AvailableFields"/> dependency property
        /// </summary>
        public static DependencyProperty AvailableFieldsProperty = DependencyProperty.Register("AvailableFields", typeof(IEnumerable<ISelectableSchemaObject>), typeof(SchemaItemControlBase));

        /// <summary>
        /// The Bindable attribute only informs designers. The registration does not set
        /// BindsTwoWayByDefault, so a binding on this property stays one-way unless the binding
        /// states TwoWay itself.
        /// </summary>
        [Bindable(true, BindingDirection.TwoWay)]
        public ISelectableSchemaObject SelectedField
        {
            get { return GetValue(SelectedFieldProperty) as ISelectableSchemaObject; }
            set { SetValue(SelectedFieldProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="SelectedField"/> dependency property
        /// </summary>
        public static DependencyProperty SelectedFieldProperty = DependencyProperty.Register("SelectedField", typeof(ISelectableSchemaObject), typeof(SchemaItemControlBase));

        /// <summary>
        /// As with SelectedField, two-way updates happen only if the binding asks for them.
        /// </summary>
        [Bindable(true, BindingDirection.TwoWay)]
        public string ItemCaption
        {
            get { return GetValue(ItemCaptionProperty) as string; }
            set { SetValue(ItemCaptionProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="ItemCaption"/> dependency property
        /// </summary>
        public static DependencyProperty ItemCaptionProperty = DependencyProperty.Register("ItemCaption", typeof(string), typeof(SchemaItemControlBase));

        /// <summary>
        /// No code in this class executes the command; it is only stored for bindings in the
        /// control's content to use.
        /// </summary>
        [Bindable(true)]
        public ICommand RemoveItemCommand
        {
            get { return GetValue(RemoveItemCommandProperty) as ICommand; }
            set { SetValue(RemoveItemCommandProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="RemoveItemCommand"/> dependency property
        /// </summary>
        public static DependencyProperty RemoveItemCommandProperty = DependencyProperty.Register("RemoveItemCommand", typeof(ICommand), typeof(SchemaItemControlBase));

        #endregion dependencyProperties

    }
}
