/*
 * Collects a phone number and stores it under Settings.PhoneKey in Application.Current.Properties.
 * An empty entry is refused with an alert. Otherwise the properties are saved to storage and the
 * page closes with PopModalAsync, so it has to be pushed modally.
 */
using System;
using Xamarin.Forms;
using Syrenex.Helpers;

namespace Syrenex.Pages
{
    /// <summary>
    /// Asks the rider's phone number when the device gives none, keeps it and closes.
    /// </summary>
    public class VerificationPage : ContentPage
    {
        Entry PhoneEntry;

        public VerificationPage()
        {
            PhoneEntry = new Entry { Placeholder = "Número de teléfono", Keyboard = Keyboard.Telephone };
            var saveButton = new Button { Text = "Continuar", TextColor = Settings.Color5, BackgroundColor = Settings.Color3 };
            saveButton.Clicked += SaveButton_Clicked;
            Content = new StackLayout { Padding = new Thickness(20), Children = { PhoneEntry, saveButton } };
        }

        async void SaveButton_Clicked(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(PhoneEntry.Text))
            {
                await DisplayAlert("Syrenex", "Por favor ingrese su número de teléfono", "Aceptar");
                return;
            }

            // Any non-empty text is accepted, and it is persisted before the pop, so the number is
            // kept even if the app stops right after.
            Application.Current.Properties[Settings.PhoneKey] = PhoneEntry.Text;
            await Application.Current.SavePropertiesAsync();
            await Navigation.PopModalAsync();
        }
    }
}
