/*
 * Publishes Android dynamic app shortcuts for activities that are both in the given collection and
 * in the favourites list loaded from the local database, and can also clear them. The class is
 * registered as the Xamarin.Forms dependency for RT.IShortcutHelper. AddAppShortCuts loads the
 * favourites, clears the existing shortcuts, then publishes at most four new ones. Any exception
 * is logged and not rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content.PM;
using Android.Graphics;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(lordaLix.Droid.Library.DSShortcutHelper))]
namespace lordaLix.Droid.Library
{
    public class DSShortcutHelper : RT.IShortcutHelper
    {
        public async System.Threading.Tasks.Task AddAppShortCuts(System.Collections.ObjectModel.ObservableCollection<RT.BPCDetails> ObjBPCDetails)
        {

            Forms.Library.Fav_Act_VM ObjFav_VM = new Forms.Library.Fav_Act_VM();

             try
            {
                // Fills ObjFav_VM.Fav_Act_List with the "GET_FAV_ASC" query; the filter below
                // reads that list, so this load must finish first.
                await RT.Library.LocalDBHelper.ExecuteOnDBAsync(ObjFav_VM, "GET_FAV_ASC", null);

                ShortcutManager manager = (ShortcutManager)Android.App.Application.Context.GetSystemService(Java.Lang.Class.FromType(typeof(ShortcutManager)));

                // Clearing happens before the null and empty checks, so a null or empty collection
                // leaves no dynamic shortcuts.
                manager.RemoveAllDynamicShortcuts();

                if (ObjBPCDetails != null && ObjBPCDetails.Count > 0)
                    {
                        // Matches on ActivityCode and keeps the input order. The query is lazy, so
                        // the favourite codes are re-selected for each item as the loop runs.
                        var ObjBPC = ObjBPCDetails.Where(b => ObjFav_VM.Fav_Act_List.Select(f => f.act_code).Contains(b.ActivityCode));

                    List<ShortcutInfo> shortcuts = new List<ShortcutInfo>();
                    int iCount = 0;



                    foreach (RT.BPCDetails Item in ObjBPC)
                            {

                            // Item.Activity is the shortcut id and both labels. The intent opens
                            // SplashActivity with a URI that joins Component, ActivityCode, Ilbo
                            // and IsOffline with "~".
                            ShortcutInfo.Builder info = new ShortcutInfo.Builder(Android.App.Application.Context, Item.Activity)
                            .SetShortLabel(Item.Activity)
                            .SetLongLabel(Item.Activity)

                            .SetIntent(new Android.Content.Intent(Android.Content.Intent.ActionView,
                                            Android.Net.Uri.Parse("content:////actions//" 
                                            + Item.Component + "~" + Item.ActivityCode + "~" + Item.Ilbo + "~" + Item.IsOffline.ToString())
                                            , Android.App.Application.Context, typeof(SplashActivity)));

                                    shortcuts.Add(info.Build());
                            iCount = iCount + 1;

                            // Caps the published set at four: with six matches, the first four are
                            // set here and the return skips the call after the loop.
                            if (iCount == 4)
                                {
                                    manager.SetDynamicShortcuts(shortcuts);
                                    return;
                                }
                            }

                            // Publishes fewer than four matches; with none, an empty list is set.
                            manager.SetDynamicShortcuts(shortcuts);
                        }

            }

            catch (Exception ex)
            {
                RT.AppManager.Timber.Log(RT.LogSeverity.Error, "[DSShortcutHelper.AddAppShortCuts] Exception :", ex);
            }

        }

        /// <summary>
        /// Clears every dynamic shortcut; failures are logged, not thrown.
        /// </summary>
        public void RemoveAllAppShortCuts()
        {

            try
            {
                ShortcutManager manager = (ShortcutManager)Android.App.Application.Context.GetSystemService(Java.Lang.Class.FromType(typeof(ShortcutManager)));

                manager.RemoveAllDynamicShortcuts();
            }

            catch (Exception ex)
            {
                RT.AppManager.Timber.Log(RT.LogSeverity.Error, "[DSShortcutHelper.RemoveAllAppShortCuts] Exception :", ex);
            }

        }


    }
}
