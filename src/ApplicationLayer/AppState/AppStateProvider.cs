/*
 * Holds the single AppStateInstance for the app and persists it through DataAccess. The provider
 * is created on first access to Current, which loads stored state at that point. Save writes back
 * whatever AppState currently holds.
 */
using System;
using ApplicationLayer.Enums;
using DataAccessLayer;


using Xamarin.Forms;

namespace ApplicationLayer.AppState
{
    public class AppStateProvider
    {
        private static AppStateProvider _instance;
        

       AppStateInstance _appState;
        public static AppStateProvider Current
        {
            get 
            {
                if (_instance == null)
                {
                    _instance = new AppStateProvider();
                }
                return _instance;
            }
        }
        public AppStateInstance AppState
        {
            get => _appState;
            set
            {
                _appState = value;


            }
        }
        private AppStateProvider()
        {
            // When nothing is stored, a new instance with default values is used, so AppState is
            // not null right after construction.
            var state = DataAccess.GetAppState();

            if (state == null)
            {
                _appState = new AppStateInstance();
            }
            else
            {
                _appState = state;

            }

        }
        public void Save()
        {
            // Any exception from saving is caught and not passed on, so callers get no indication
            // of whether the save succeeded.
            try
            {
                DataAccess.SaveAppState(AppState);
            }
            catch(Exception e)
            {

            }
           
        }






    }
}
