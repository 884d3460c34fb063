using lordaLix.RT;
using lordaLix.RT.Library;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using lordaLix.RT.Library.Models;

#if ANDROID
using Android.OS;
#endif


namespace lordaLix.UI
{
    public partial class ServerInformation : lordaLix.Forms.Library.PageBase
    {
        ServerInformation_VM Object_VM;
        public ServerInformation(int ID = -1)
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            this.ID = ID;
            Object_VM = new ServerInformation_VM();
            Object_VM.id = ID;
            btnSave.Clicked += BtnSave_Clicked;
            btnCancel.Clicked += BtnCancel_Clicked;
            swtDebug.Toggled += swtDebugToggled;
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += ToggleStackTapped;
            stkDebug.GestureRecognizers.Add(tapGestureRecognizer);
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        int ID = -1;
        protected async override void OnBindingContextChanged()
        {
            try
            {
                base.OnBindingContextChanged();
                if (BindingContext != null && BindingContext is Dictionary<string, string> dict)
                {
                    if (ID != -1)
                    {
                        await LocalDBHelper.ExecuteOnDBAsync(Object_VM, "FET_SERVER_INFO");
                    }
                    BindingContext = Object_VM;

                }
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Error, ex);
            }

        }

        private void ToggleStackTapped(object sender, EventArgs e)
        {
            swtDebug.IsToggled = !swtDebug.IsToggled;
        }

        private void BtnCancel_Clicked(object sender, EventArgs e)
        {
           base. Navigation.PopModalAsync();
        }

        private async void BtnSave_Clicked(object sender, EventArgs e)
        {
            try
            {
                if(!string.IsNullOrEmpty(Object_VM.name) && !string.IsNullOrEmpty(Object_VM.base_url))
                {
#if ANDROID
                    if ((int) Build.VERSION.SdkInt >= 28)
                    {
                        if (!Object_VM.base_url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
                        {
                            await DisplayAlert("Alert", " Android Pie Supports Only Secured Login Host [ HTTPS ] ", "OK");
                            return;
                        }
                    }
#endif
                    DBQueueModel _DBModel = new DBQueueModel(Object_VM, "INS_NEW_SERVER");

                    if (Object_VM.is_debug == 0)
                        AppManager.GetAppManager().SetDebugOption(false);
                    else
                        AppManager.GetAppManager().SetDebugOption(true);

                    if (ID == -1)
                    {
                        Object_VM.app_folder = Guid.NewGuid().ToString();
                        await LocalDBHelper.GetQueryListAsync(_DBModel);
                    }
                    else
                    {
                        _DBModel.TaskName = "UPD_SERVER_INFO";
                        await LocalDBHelper.GetQueryListAsync(_DBModel);
                    }
                    await Navigation.PopModalAsync();
                }
                else
                {
                    AppManager.Timber?.Log(LogSeverity.Debug,"Name/Url should not be empty");
                }
            }
            catch (Exception ex)
            {
                AppManager.Timber?.Log(LogSeverity.Debug, "ServerInformation.BtnSave_Clicked]", ex);
            }

        }

        void swtDebugToggled(object sender, EventArgs e)
        {
            try
            {
                if(Object_VM!=null)
                {
                    if (swtDebug.IsToggled)
                        Object_VM.is_debug = 1;
                    else
                        Object_VM.is_debug = 0;

                }
            }
            catch(Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Debug, "ServerInformation.swtDebugToggled", ex);
            }

        }

        protected override bool OnBackButtonPressed()
        {
            base.Navigation.PopModalAsync();
            return true;

        }
    }
}
