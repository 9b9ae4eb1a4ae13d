/*
 * Bindable context for one friend entry on a bar, exposing an id, name, score and number as
 * observable properties. Each plain property reads and writes the value held in its matching
 * Property field, so anything bound to that field sees the change.
 */
using EZData;

namespace Assets.Scripts.NData
{
    public class FriendOnBarView : Context
    {
        /// <summary>
        /// The Property fields are readonly, so the instances that bindings attach to never change
        /// for the life of the context.
        /// </summary>
        private readonly Property<string> _privateIdProperty = new Property<string>();
        private readonly Property<string> _privateNameProperty = new Property<string>();
        private readonly Property<string> _privateScoreProperty = new Property<string>();
        private readonly Property<int> _privateNumberProperty = new Property<int>();

        public FriendOnBarView()
            : base()
        {
        }

        public Property<string> IdProperty
        {
            get { return this._privateIdProperty; }
        }

        public string Id
        {
            get { return this.IdProperty.GetValue(); }
            set { this.IdProperty.SetValue(value); }
        }

        public Property<string> NameProperty
        {
            get { return this._privateNameProperty; }
        }

        public string Name
        {
            get { return this.NameProperty.GetValue(); }
            set { this.NameProperty.SetValue(value); }
        }

        public Property<string> ScoreProperty
        {
            get { return this._privateScoreProperty; }
        }

        /// <summary>
        /// Score is held as text, unlike Number, so any formatting is done by whoever sets it.
        /// </summary>
        public string Score
        {
            get { return this.ScoreProperty.GetValue(); }
            set { this.ScoreProperty.SetValue(value); }
        }


        public Property<int> NumberProperty
        {
            get { return this._privateNumberProperty; }
        }

        public int Number
        {
            get { return this.NumberProperty.GetValue(); }
            set { this.NumberProperty.SetValue(value); }
        }
    }

}
