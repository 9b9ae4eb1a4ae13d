/*
 * EZData context that holds one instance of each screen's view model, plus a Dividers collection.
 * The constructor creates every view before ViewModel binds the context, so bindings find non-null
 * objects. The rest of the code reaches these views through ViewModel.UI.
 */
using UnityEngine;
using EZData;

using Assets.Scripts.NData;

public class UI : Context {

	/// <summary>
	/// Backing collection exposed only through the read-only Dividers getter.
	/// </summary>
	private readonly Collection<DividerView> _privateDividers = new Collection<DividerView>(false);

	public UI()
	{

		TutorialView = new TutorialView();
		StartLevelView = new StartLevelView();
		MapView = new MapView();
		GameboardView = new GameboardView();
		GameboardUIView = new GameboardUIView();
		WinView = new WinView();
		OutOfMovesView = new OutOfMovesView();
		PauseView = new PauseView();
		AddCoinsView = new AddCoinsView();
		AddLifesView = new AddLifesView();
		TutorialModalView = new TutorialModalView();
		SettingsView = new SettingsView();
		SocialBarView = new SocialBarView();


		// Fills the collection with two DividerView entries whose text is "test".
		for(int i=0; i<2; i++){
			Dividers.Add(new DividerView(){
				Text = "test"
			});
		}
	}

	public TutorialView TutorialView { get; set; }
	public StartLevelView StartLevelView { get; set; }
	public MapView MapView { get; set; }
	public GameboardView GameboardView { get; set; }
	public GameboardUIView GameboardUIView { get; set; }
	public WinView WinView { get; set; }
	public OutOfMovesView OutOfMovesView { get; set; }
	public PauseView PauseView { get; set; }
	public AddCoinsView AddCoinsView { get; set; }
	public AddLifesView AddLifesView { get; set; }
	public TutorialModalView TutorialModalView { get; set; }
	public SettingsView SettingsView { get; set; }
	public SocialBarView SocialBarView { get; set; }


	public Collection<DividerView> Dividers{
		get{return _privateDividers;}
	}
}
