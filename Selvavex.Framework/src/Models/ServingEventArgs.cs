using System;

namespace Selvavex.Framework.Models
{
    /// <summary>
    /// The serving event args class.
    /// </summary>

    public class ServingEventArgs : EventArgs
    {

        #region Private Fields

        /// <summary>
        /// The body.
        /// </summary>

        private string _Body;

        /// <summary>
        /// The location
        /// </summary>

        private ServingLocation _Location;

        /// <summary>
        /// The cancel.
        /// </summary>

        private bool _Cancel;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ServingEventArgs"/> class.
        /// </summary>
        /// <param name="body">The body.</param>
        /// <param name="location">The location.</param>

        public ServingEventArgs(string body, ServingLocation location)
        {
            _Body = body;
            _Location = location;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the body.
        /// </summary>
        /// <value>The body.</value>

        public string Body
        {
            get
            {
                return _Body;
            }
            set
            {
                _Body = value;
            }
        }

        /// <summary>
        /// Gets or sets the location.
        /// </summary>
        /// <value>The location.</value>

        public ServingLocation Location
        {
            get
            {
                return _Location;
            }
            set
            {
                _Location = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ServingEventArgs"/> is cancel.
        /// </summary>
        /// <value><c>true</c> if cancel; otherwise, <c>false</c>.</value>

        public bool Cancel
        {
            get
            {
                return _Cancel;
            }
            set
            {
                _Cancel = value;
            }
        }

        #endregion

    }
}
