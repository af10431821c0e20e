/*
 * Holds two static User slots for the two players. User1 is built with a marker name that makes it
 * load its team from Prefs. SetInfo subscribes to PhotoCache and unsubscribes once this user's own
 * photo arrives. OnEditUser is raised after each change.
 */
using UnityEngine;
using System;

public static class Users
{
	#region USER

    public static User User1 = new User("Player_1_Init");
    public static User User2 = new User("Player 2");
    

	public class User
	{
		public string Name = string.Empty;
        public string Login = string.Empty;
	    public int Level = 0;
        public Sprite Photo = null;
        public float timeTurn = 10f;
        public Team Team = new Team(string.Empty, 1, 1, 1);
	    public Action OnEditUser = () => { };

        public User(string Name)
	    {
            this.Name = Name;
            // The marker name is replaced by "Player 1", and only this slot reads the selected
            // team from Prefs.
            if (Name == "Player_1_Init")
            {
                this.Name = "Player 1";
                string selectedTeam = Prefs.GetString("selectedTeam");
                int selectedTeamAim = Prefs.GetInt("selectedTeamAim");
                int selectedTeamTime = Prefs.GetInt("selectedTeamTime");
                int selectedTeamForce = Prefs.GetInt("selectedTeamForce");
                Team = new Team(selectedTeam, selectedTeamAim, selectedTeamTime, selectedTeamForce);
            }

	        // During construction only the empty default lambda is attached, so no outside
	        // listener hears this call.
	        OnEditUser();
	    }

	    public void SetInfo(string Name, int Level, string Login)
	    {
	        this.Name = Name;
            this.Level = Level;
            this.Login = Login;

            // Subscribes before requesting because GetPhoto raises the event at once when the
            // photo is already cached.
            PhotoCache.OnGetPhoto += OnGetPhoto;
            PhotoCache.GetPhoto(Login);

            OnEditUser();
	    }



        private void OnGetPhoto(PhotoCache.Photo photo)
        {
            // The event is shared by all users, so only a photo for this Login is taken.
            if (photo.PlayerLogin == Login)
            {
                this.Photo = photo.PlayerPhoto;

                PhotoCache.OnGetPhoto -= OnGetPhoto;
                OnEditUser();                
            }
        }

	}

    #endregion
}
