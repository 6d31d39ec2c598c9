/*
 * Shows every property in the studio manifest as a checkable tile inside a shaded query, sorted by
 * translated name, and hands the checked set back when the query closes. Show copies the caller's
 * array into SelectSet and stores a callback. Each time the query is shown, the tiles are rebuilt
 * from the manifest and checked according to that set. Hiding, by any route, passes the current
 * set to the callback and then clears both fields.
 */
using Inv.Support;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pathos
{
    internal sealed class PropertyPicker : Inv.Panel<CustomQuery>
    {
        public PropertyPicker(Shell Shell, StudioSurface Studio, Inv.Surface Surface)
        {
            this.Studio = Studio;

            Base = new CustomQuery(Surface)
            {
                IsShaded = true,
            };

            var TilePanel = new TilePanel(Shell, null, Surface);
            Base.Content = TilePanel;

            TilePanel.IsFocusable = true;
            TilePanel.Margin.Set(88);
            TilePanel.Alignment.Center();
            TilePanel.Caption = Literal.PROPERTIES;

            Base.ShowEvent += () =>
            {
                TilePanel.RemoveItems();

                foreach (var Property in Studio.Manifest.Properties.List.OrderBy(I => Translation.GetName(I)))
                {
                    var PropertyTile = TilePanel.AddButton();
                    PropertyTile.Colour = Inv.Colour.DodgerBlue;
                    PropertyTile.Set(Theme.GetImage(Property.Glyph), null, Translation.GetName(Property), null);
                    PropertyTile.SingleTapEvent += () =>
                    {
                        // HashSet.Add returns false when the item is already present, so one tap
                        // adds an unchecked property or removes a checked one.
                        if (!SelectSet.Add(Property))
                            SelectSet.Remove(Property);

                        PropertyTile.IsChecked = SelectSet.Contains(Property);
                    };
                    PropertyTile.ContextTapEvent += () =>
                    {
                        // A context tap opens help for the property and leaves the selection
                        // unchanged.
                        Studio.HelpPanel.ShowProperty(Property);
                    };
                    PropertyTile.IsChecked = SelectSet.Contains(Property);
                }

                ShowEvent?.Invoke();
            };
            Base.HideEvent += () =>
            {
                HideEvent?.Invoke();

                // The array follows the set's enumeration order, not the order of the tiles.
                SelectAction?.Invoke(SelectSet.ToArray());

                // Both fields are reset, so each Show starts from the array it is given.
                SelectSet = null;
                SelectAction = null;
            };
        }

        public bool IsVisible => Base.IsVisible;

        public event Action ShowEvent;
        public event Action HideEvent;

        public void Show(Property[] SelectArray, Action<Property[]> SelectAction)
        {
            SelectSet = SelectArray.ToHashSetX();
            this.SelectAction = SelectAction;

            Base.Show();
        }

        public void Hide()
        {
            Base.Hide();
        }

        private readonly StudioSurface Studio;
        private HashSet<Property> SelectSet;
        private Action<Property[]> SelectAction;
    }
}
