using System;
using System.Linq;
using System.Web;
namespace Selvavex.Framework.Models
{
	public class Profile:Entity<Profile>, IEntity
    {

        #region 构造函数
        /// <summary>
        /// Prevents a default instance of the <see cref="Profile"/> class from being created.
        /// </summary>
        /// <param name="username">The username.</param>
        private Profile(string username) 
        {
            Gender = GenderEnum.Unknown;
            BirthDay = System.DateTime.MinValue;
            Username = username;
        }

        /// <summary>
        /// For the serializer, which fills the saved values in.
        /// </summary>
        private Profile()
        {
        }
        #endregion
		#region 属性
        /// <summary>
        /// Gets or sets the gender.
        /// </summary>
        /// <value>The gender.</value>
        public GenderEnum Gender { get; set; }
        /// <summary>
        /// Gets or sets the username.
        /// </summary>
        /// <value>The username.</value>
        public string Username { get; set; }
		/// <summary>
		/// Gets or sets the birth day.
		/// </summary>
		/// <value>The birth day.</value>
        public DateTime BirthDay { get; set; }
        /// <summary>
        /// Gets or sets the avatar.
        /// </summary>
        /// <value>The avatar.</value>
        public string Avatar { get; set; }
        /// <summary>
        /// Gets or sets the birth place.
        /// </summary>
        /// <value>The birth place.</value>
        public Address HomeTown { get; set; }
        /// <summary>
        /// Gets or sets the city.
        /// </summary>
        /// <value>The city.</value>
        public Address CurrentCity { get; set; }
        /// <summary>
        /// Gets or sets the homepage URL.
        /// </summary>
        /// <value>The homepage URL.</value>
        public string HomepageUrl { get; set; }
        #endregion
		#region static methods

        /// <summary>
        /// Gets the profile.
        /// </summary>
        /// <param name="username">The username.</param>
        public static Profile GetProfile(string username) 
        {
            System.Web.Security.MembershipUser member = System.Web.Security.Membership.GetUser(username);
            if (member != null) 
            {
                Profile profile = new Profile(username);
                System.Web.Script.Serialization.JavaScriptSerializer jss = new System.Web.Script.Serialization.JavaScriptSerializer();
                if (member.Comment != null)
                {
                    Profile pro = jss.Deserialize<Profile>(member.Comment);
                    if (pro != null)
                    {
                        profile = pro;
                    }
                }
                return profile;
            }
            return null;
        }

        #endregion
        #region other methods
        /// <summary>
        /// Updates this instance.
        /// </summary>
        public void Update() 
        {
            System.Web.Script.Serialization.JavaScriptSerializer jss = new System.Web.Script.Serialization.JavaScriptSerializer();
            if(!string.IsNullOrEmpty(Username))
            {
                var user = System.Web.Security.Membership.GetUser(Username);
                if (user != null)
                {
                    //json serialize
                    user.Comment = jss.Serialize(this);
                    System.Web.Security.Membership.UpdateUser(user);
                }
            }
        }

        #endregion
    }
}
