/*
 * Holds app state that AppStateProvider loads and saves: a timestamp and two flags.
 */
using ApplicationLayer.Enums;
using DataAccessLayer;


using Xamarin.Forms;

namespace ApplicationLayer.AppState
{
    public class AppStateInstance
    {
        public long TimeStamp { get; set; }
        public bool JumpToMainPage { get; set; }

        public bool MusicIsPlaying { get; set; }




    }
}
