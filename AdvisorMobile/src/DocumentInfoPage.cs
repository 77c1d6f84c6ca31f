/*
 * Shows a list of DocumentInfo items as InfoCell rows on a WhiteSmoke background; the list is the
 * page's whole content.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Microsoft.Azure.Mobile.Analytics;
using AdvisorMobile.Classes;
using AdvisorMobile.Views;
using System.Net.Http;
using Newtonsoft.Json;

namespace AdvisorMobile
{
    public class DocumentInfoPage : ContentPage
    {
        public DocumentInfoPage (List<DocumentInfo> documentInfo)
        {
            NavigationPage.SetBackButtonTitle (this, "");
            var list = new ListView 
            { 
                HasUnevenRows = true, 
                ItemTemplate = new DataTemplate (typeof(InfoCell)), 
                ItemsSource = documentInfo, 
                SeparatorVisibility = SeparatorVisibility.None };
            // Selection is cleared on every tap so a tapped row does not stay highlighted.
            list.ItemTapped += (sender, e) =>
            {
                ((ListView)sender).SelectedItem = null;
            };
            list.BackgroundColor = Color.WhiteSmoke;
            this.Content = list;
        }     
    }
}
