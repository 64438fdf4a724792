/*
 * Runs one NES emulator session on a phone page that shares the graphics device between
 * Silverlight and XNA. OnNavigatedTo reads the settings, finds the game from the "index" query
 * value, builds the emulator and controllers through Initialize, loads textures and can restore a
 * save slot before it starts a GameTimer. The timer's Update event runs emulation in batches paced
 * by an elapsed-tick budget, and its Draw event copies the PPU buffer into a 256x224 texture and
 * draws it with the virtual controller. The back key toggles a pause menu that puts the CPU to
 * sleep and offers save, load, reset and main menu. Saving serializes on the dispatcher and writes
 * on the thread pool, guarded by the volatile _isSaving flag. IsWorking is set at the start of
 * OnUpdate and OnDraw so the ad error handler can wait before it rebuilds the controllers.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Eltenia.Util;
using vneslightmangopublic1.Controls;
using vneslightmangopublic1.DB;
using vneslightmangopublic1.ViewModel;
using vNESLight.Core;
using vNESLight.Misc;
using vNESLight.Input;
using vNESLight.Input.VirtualControls;
using Telerik.Windows.Controls;
using Color = Microsoft.Xna.Framework.Color;
using Rectangle = Microsoft.Xna.Framework.Rectangle;
using vneslightmangopublic1.Model;
using System.Threading;
using System.Collections.Generic;
using System.Windows.Controls;
using Microsoft.Advertising.Mobile.Xna;
using DrawableAd = Microsoft.Advertising.Mobile.Xna.DrawableAd;

namespace vneslightmangopublic1
{
	public partial class GamePage : PhoneApplicationPage
	{
		private const bool DisplayMemoryUsage = false;
		/// <summary>
		/// White at half strength tints the frozen game frame drawn behind the pause menu.
		/// </summary>
		private readonly Color _pausedColor = Color.White * 0.5f;
		/// <summary>
		/// 57344 is 256 × 224, the pixel count of _emulatorView, so a copy of this length fills the
		/// texture exactly.
		/// </summary>
		private const int CroppedBufferLength = 57344;
		/// <summary>
		/// 2048 is 8 rows of 256 pixels, so the copy into _emulatorView starts 8 rows into the PPU
		/// buffer.
		/// </summary>
		private const int CroppedBufferStart = 2048;

		/// <summary>
		/// Used as the navigation target whenever the back stack is empty.
		/// </summary>
		private readonly Uri _mainPageUri = new Uri("/MainPage.xaml?FromTile=true", UriKind.Relative);

		private readonly GameTimer timer;
		private readonly ContentManager content;
		private readonly FrameRateCounterSL _frameRateCounter;
		private SpriteBatch spriteBatch;
		private NES _vNes;
		private Texture2D _emulatorView;
		private SpriteFont _debugFont;
		private Rectangle _emulatorViewBounds;

		private bool _showFPS;
		private bool _useKeyboard;
		private bool _noFPSLimit;
		private int _frameSkipCount;
		private bool _fullscreenStretch;
		private int _frameRateCap;
		private bool _enableSound;
		private bool _PALMode;
		private int _phoneGen;

		private vneslightmangopublic1.DB.NesEntry _currentGame;

		//DEBUG
		private bool UseDebugStopWatch;
		private long currentMemoryUsage;
		private bool crashed;

		private PageOrientation lastOrientation = PageOrientation.Landscape;

		private VirtualController currentVirtualController;
		private VirtualController landscapeController;
		private VirtualController portraitController;

		private PauseMenu _pauseMenu;
		private UIElementRenderer _pauseMenuTexture;

		private readonly Stopwatch frameskipStopwatch = new Stopwatch();
		private bool doFrameSkipping;
		private bool automaticFrameSkip;
		/// <summary>
		/// Elapsed-tick budget that OnUpdate must accumulate before it runs one batch of emulated
		/// frames.
		/// </summary>
		private long ticksPerFrame;

		/// <summary>
		/// Volatile because a thread-pool work item and the dispatcher both read and write it
		/// during a save.
		/// </summary>
		private volatile bool _isSaving;
		/// <summary>
		/// Last state bytes saved or loaded, so loading the same slot again skips the file read;
		/// cachedSaveStateSlot of -1 means no slot is cached.
		/// </summary>
		private byte[] cachedSaveState;
		private int cachedSaveStateSlot = -1;

		private DetailsViewModel _details;

		private bool IsTrial;
		/// <summary>
		/// Lets ad_ErrorOccurred wait for a running OnUpdate or OnDraw before it rebuilds the
		/// controllers.
		/// </summary>
		private volatile bool IsWorking;
		private Texture2D savingTexture;
		private bool AdsInitalized;
		/// <summary>
		/// Carries leftover ticks from one update to the next, so the average pace holds across
		/// uneven timer intervals.
		/// </summary>
		private long curFrameTimeTicks;
		private Stopwatch frameTimer = new Stopwatch();

		#region Constructor

		/// <summary>
		/// Only wires the timer and pause menu events; the timer is started later by OnNavigatedTo,
		/// once the emulator exists.
		/// </summary>
		public GamePage()
		{
			InitializeComponent();

			content = (Application.Current as App).Content;
			timer = new GameTimer();
			timer.Update += OnUpdate;
			timer.Draw += OnDraw;

			_frameRateCounter = new FrameRateCounterSL(content);

			_pauseMenu = PauseMenu;
			_pauseMenu.Resume += (s, e) =>
			{
				this.HidePauseMenu();
			};
			_pauseMenu.MainMenu += OnMainMenu;
			_pauseMenu.Save += OnSave;
			_pauseMenu.Load += OnLoad;
			_pauseMenu.Reset += OnReset;

			this.BackKeyPress += this.GamePageOnBackKeyPress;

			this.SupportedOrientations = SupportedPageOrientation.PortraitOrLandscape;
		}

		#endregion

		#region Events

		private void OnOrientationChanged(object sender, OrientationChangedEventArgs e)
		{
			// ToShort reduces the orientation to plain Landscape or Portrait so it can be compared
			// with lastOrientation.
			var newOrientation = e.Orientation.ToShort();
			if (newOrientation == this.lastOrientation)
				return;

			if (newOrientation == PageOrientation.Landscape)
			{
				this.currentVirtualController = this.landscapeController;
				_pauseMenu.GoLandscape();
				if (_pauseMenuTexture != null) _pauseMenuTexture.Dispose();
				// The pause menu renderer must match the screen size, so it is disposed and
				// rebuilt at 800x480 for landscape and 480x800 for portrait.
				_pauseMenuTexture = new UIElementRenderer(LayoutRoot, 800, 480);
			}

			else if (newOrientation == PageOrientation.Portrait)
			{
				this.currentVirtualController = this.portraitController;
				_pauseMenu.GoPortrait();
				if (_pauseMenuTexture != null) _pauseMenuTexture.Dispose();
				_pauseMenuTexture = new UIElementRenderer(LayoutRoot, 480, 800);
			}

			if (IsTrial)
				this.CreateOrUpdateAds(newOrientation);

			this.lastOrientation = newOrientation;
		}

		private void GamePage_LayoutUpdated(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// While a save is running, the page shows a message box and blocks until it closes instead
		/// of navigating, so the user has to choose main menu again.
		/// </summary>
		void OnMainMenu(object sender, RoutedEventArgs e)
		{
			if (_isSaving)
			{
				var result =
					Guide.BeginShowMessageBox("Please wait", "Saving in progress", new[] { "Ok" }, 0, MessageBoxIcon.Warning, null, null);
				result.AsyncWaitHandle.WaitOne();
			}
			else
			{
				if (NavigationService.CanGoBack) NavigationService.GoBack();
				else NavigationService.Navigate(_mainPageUri);
			}
		}

		void OnSave(object sender, RoutedEventArgs e)
		{
			try
			{
				SaveState();
			}
			catch
			{
				// Clearing the flag here keeps a failed save from blocking every later save.
				_isSaving = false;
				DisplayUnableToSaveState();
			}
		}

		/// <summary>
		/// Serializing the emulator state and reading the texture happen on the dispatcher; the
		/// file write and thumbnail run on the thread pool. _isSaving is cleared only after the
		/// thumbnail has been applied, so a second save started meanwhile just shows "Saving in
		/// progress".
		/// </summary>
		private void SaveState()
		{
			if (!_isSaving)
			{
				_isSaving = true;
				try
				{
					Dispatcher.BeginInvoke(new Action(() =>
					{
						// make a save state
						byte[] saveState;
						using (MemoryStream ms = new MemoryStream())
						{
							using (BinaryWriter writer =
								new BinaryWriter(ms))
							{
								_vNes.stateSaveBinary(writer);
								saveState = ms.ToArray();
								// The cache is filled before the file is written, so loading this
								// slot right away restores from memory.
								cachedSaveState = saveState;
							}
						}

						// The slot is read when the dispatcher callback runs, not when OnSave was
						// called.
						var slot = _details.SelectedItem;
						cachedSaveStateSlot = slot.Slot;

						// Copies the current frame now, since the emulator keeps writing to
						// _emulatorView after the pause menu hides.
						ushort[] data = new ushort[CroppedBufferLength];
						_emulatorView.GetData(data);

						this.HidePauseMenu();
						
						ThreadPool.QueueUserWorkItem(o =>
						{
							// save the bastard
							SaveStateHandler saveStateHandler = new SaveStateHandler();
							saveStateHandler.Save(slot.Path, saveState);

							// make a thumbnail
							using (
								var thumbnailTexture = new Texture2D(SharedGraphicsDeviceManager.Current.GraphicsDevice, 256, 224, false,
													SurfaceFormat.Bgr565))
							{
								thumbnailTexture.SetData(data);
								ThumbnailMaker.Create(thumbnailTexture, slot.ThumbnailPath, ThumbnailMaker.ThumbWidth, ThumbnailMaker.ThumbHeight);

								// Slot properties are set back on the UI thread because
								// BitmapImage must be created there.
								Dispatcher.BeginInvoke(new Action(() =>
								{
									slot.Thumbnail = ThumbnailMaker.Get(slot.ThumbnailPath, BitmapCreateOptions.BackgroundCreation);
									slot.LastSaved = DateTime.Now;
									_isSaving = false;
								}));
							}
						});
					}));
				}
				catch
				{
					_isSaving = false;
				}
			}
			else
			{
				DisplayError("Please wait", "Saving in progress..");
			}
		}

		private void DisplayUnableToLoadState()
		{
			this.DisplayError("Save state", "Unable to load save state");
		}

		private void DisplayUnableToSaveState()
		{
			this.DisplayError("Save state", "Unable to save state");
		}

		/// <summary>
		/// Shows a one-button warning and blocks until it closes; nothing is shown if another Guide
		/// box is already up. With goBack set, the page leaves after OK.
		/// </summary>
		private void DisplayError(string title, string text, bool goBack = false)
		{
			if (Guide.IsVisible)
				return;

			var results = Guide.BeginShowMessageBox(title, text, new[] { "Ok" }, 0, MessageBoxIcon.Warning,
													(r) =>
													{
														Guide.EndShowMessageBox(r);

														if (!goBack) return;
														if (NavigationService.CanGoBack) NavigationService.GoBack();
														else NavigationService.Navigate(_mainPageUri);
													},
													null);

			results.AsyncWaitHandle.WaitOne();
		}

		/// <summary>
		/// Uses the cached bytes when the slot matches and the cache is non-empty; otherwise it
		/// reads the slot file, if the game has one, and caches it on success. A slot with no cache
		/// and no file leaves the emulator state unchanged without a message.
		/// </summary>
		private void LoadSaveState(int index)
		{
			bool doLoad = false;

			// we cache the save state if we came from it
			if (cachedSaveStateSlot == index && cachedSaveState != null)
			{
				// do we have the save state?
				if (cachedSaveState.Length > 0)
				{
					try
					{
						using (MemoryStream ms = new MemoryStream(cachedSaveState))
						{
							using (BinaryReader reader = new BinaryReader(ms))
							{
								_vNes.stateLoadBinary(reader);
							}
						}
					}
					catch
					{
						DisplayUnableToLoadState();
					}
				}
				else
				{
					// if not we're going to load it
					doLoad = true;
				}
			}
			else
			{
				doLoad = true;
			}

			if (doLoad && _currentGame.HasSaveStateByIndex(index))
			{
				// no cached save state, load from file
				SaveStateHandler saveStateHandler = new SaveStateHandler();
				byte[] saveState = saveStateHandler.Load(_currentGame.FullSaveFilePathByIndex(index));
				// A null result from the handler is treated as a failed load.
				if (saveState == null)
				{
					DisplayUnableToLoadState();
					return;
				}

				try
				{
					using (MemoryStream ms = new MemoryStream(saveState))
					{
						using (BinaryReader reader = new BinaryReader(ms))
						{
							_vNes.stateLoadBinary(reader);
						}
					}
					cachedSaveStateSlot = index;
					cachedSaveState = saveState;
				}
				catch
				{
					DisplayUnableToLoadState();
				}
			}
		}

		void OnReset(object sender, RoutedEventArgs e)
		{
			if (Guide.IsVisible)
				return;

			var results = Guide.BeginShowMessageBox("Reset", "Are you sure?",
				new[] { "yes", "no" }, 0, MessageBoxIcon.Alert,
				(r) =>
				{
					// Button 0 is "yes"; a box dismissed with no choice gives null, which
					// GetValueOrDefault(1) turns into "no".
					var result = Guide.EndShowMessageBox(r).GetValueOrDefault(1);
					if (result == 0)
					{
						_vNes.reloadRom();
						// The callback may run off the UI thread, so hiding the menu is sent
						// through the dispatcher.
						this.Dispatcher.BeginInvoke(() => this.HidePauseMenu());
					}
				},
				null);

			results.AsyncWaitHandle.WaitOne();
		}

		void OnLoad(object sender, RoutedEventArgs e)
		{
			this.LoadSaveState(this._details.SelectedItem.Slot);
			this.HidePauseMenu();
		}

		/// <summary>
		/// The CPU sleeps exactly while the menu is visible, keeping emulation and menu state in
		/// step.
		/// </summary>
		private void HidePauseMenu()
		{
			_pauseMenu.IsVisible = false;
			_vNes.cpu.IsSleeping = _pauseMenu.IsVisible;
		}

		private void ShowPauseMenu()
		{
			_pauseMenu.IsVisible = true;
			_vNes.cpu.IsSleeping = _pauseMenu.IsVisible;
		}
		/// <summary>
		/// Logs the crash, destroys the emulator, turns off graphics sharing and leaves the page.
		/// Each part is in its own try, so a logging failure does not stop recovery.
		/// </summary>
		private void CurrentOnUnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
		{
			try
			{
				Dictionary<string, string> attributes = new Dictionary<string, string>();
				attributes.Add("exception", e.ExceptionObject.Message);
				App.appSession.tagEvent("App crash", attributes);
			}
			catch { }

			try
			{
				// Set first so OnDraw clears to black and the back key stops toggling the menu.
				crashed = true;
				if (_vNes != null) _vNes.destroy();

				if (!Guide.IsVisible)
				{
					var results = Guide.BeginShowMessageBox("Crashed!", "I'm sorry, but the game just crashed. Going back to the main page.",
						new[] { "Ok" }, 0, MessageBoxIcon.Error, null, null);
					Guide.EndShowMessageBox(results);
					results.AsyncWaitHandle.WaitOne();
				}
				SharedGraphicsDeviceManager.Current.GraphicsDevice.SetSharingMode(false);

				if (this.NavigationService.CanGoBack) this.NavigationService.GoBack();
				else this.NavigationService.Navigate(this._mainPageUri);
			}
			catch { }

			// Hands unhandled exceptions back to the app and detaches this handler; e.Handled
			// keeps the app running.
			App.HandleException = true;
			Application.Current.UnhandledException -= this.CurrentOnUnhandledException;
			e.Handled = true;
		}

		/// <summary>
		/// After a crash the back key leaves normally; otherwise it is cancelled and toggles the
		/// pause menu and CPU sleep together.
		/// </summary>
		private void GamePageOnBackKeyPress(object sender, CancelEventArgs e)
		{
			if (this.crashed)
			{
				e.Cancel = false;
				return;
			}

			e.Cancel = true;
			this._vNes.rom.closeRom();
			this._pauseMenu.IsVisible = !this._pauseMenu.IsVisible;
			_vNes.cpu.IsSleeping = _pauseMenu.IsVisible;
		}
		
		#endregion

		#region Navigation

		protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
		{
			try
			{
				// Leaving the page always lands in the paused state, so OnUpdate runs no emulation
				// until the menu is dismissed.
				_pauseMenu.IsVisible = true;

				// Controller layouts depend on IsTrial, so the cached layouts are dropped if the
				// trial state changed.
				if (IsTrial != App.IsTrial)
				{
					VirtualControllerDataCache.Reset();
				}

				_vNes.rom.closeRom();

				// Teardown happens only on back navigation or a move to the main page; other
				// navigations keep the emulator alive for a return.
				if (e.NavigationMode == NavigationMode.Back || e.Uri == _mainPageUri)
				{
					App.HandleException = true;
					Application.Current.UnhandledException -= this.CurrentOnUnhandledException;

					try
					{
						// Thumbnails come from the last frame left in _emulatorView: one at the
						// standard thumbnail size and one at 48x48.
						ThumbnailMaker.Create(_emulatorView, _currentGame.FullThumbnailPath, ThumbnailMaker.ThumbWidth, ThumbnailMaker.ThumbHeight);
						ThumbnailMaker.Create(_emulatorView, _currentGame.FullSmallThumbnailPath, 48, 48);

						if (!_currentGame.HasThumbnail)
							_currentGame.HasThumbnail = true;

						BitmapImage thumbnail = ThumbnailMaker.Get(_currentGame.FullThumbnailPath, BitmapCreateOptions.BackgroundCreation);
						BitmapImage smallThumbnail = ThumbnailMaker.Get(_currentGame.FullSmallThumbnailPath, BitmapCreateOptions.BackgroundCreation);

						_currentGame.Thumbnail = thumbnail;
						_currentGame.SmallThumbnail = smallThumbnail;
					}
					finally
					{
						// The game is stopped and released even when a thumbnail could not be
						// made, as for a game that never started.
						if (timer != null)
						{
							timer.Stop();
						}

						if (_vNes != null)
						{
							_vNes.destroy();
							_vNes = null;
						}

						App.Locator.Details.NavigatedFrom();
						SharedGraphicsDeviceManager.Current.GraphicsDevice.SetSharingMode(false);
					}
				}
			}
			catch { }

			base.OnNavigatedFrom(e);
		}

		/// <summary>
		/// Setup runs only on New navigation; returning to the page by back navigation resumes the
		/// existing session.
		/// </summary>
		protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
		{
			if (e.NavigationMode == NavigationMode.New) // normal navigation
			{
				// Sharing mode hands the device to XNA for drawing; OnNavigatedFrom and the crash
				// handler turn it off again.
				SharedGraphicsDeviceManager.Current.GraphicsDevice.SetSharingMode(true); // sharing the graphics device for silverlight and xna
				SharedGraphicsDeviceManager.Current.SynchronizeWithVerticalRetrace = false;
				
				// Bgr565 matches the format of _emulatorView and the PPU buffers it is filled
				// from.
				SharedGraphicsDeviceManager.Current.PreferredBackBufferFormat = SurfaceFormat.Bgr565;
				SharedGraphicsDeviceManager.Current.PreferredBackBufferHeight = 480;
				SharedGraphicsDeviceManager.Current.PreferredBackBufferWidth = 800;

				spriteBatch = new SpriteBatch(SharedGraphicsDeviceManager.Current.GraphicsDevice);

				this.IsTrial = App.IsTrial;
				
				// settings
				AppSettings settings = App.Locator.AppSettingsCache.Data;

				this._useKeyboard = settings.UseKeyboard;
				this._showFPS = settings.ShowFPS;
				this._enableSound = settings.UseSound;
				this._frameRateCap = settings.FrameRateCap;
				this.automaticFrameSkip = settings.AutoFrameskip;

				// A frame rate cap of 0 in the settings means no limit.
				this._noFPSLimit = _frameRateCap == 0;
				this._PALMode = settings.PALMode;
				this._frameSkipCount = settings.FrameSkipCount;
				this._fullscreenStretch = settings.FullscreenStretch;
				this._phoneGen = settings.PhoneGen;
				
				this.doFrameSkipping = _frameSkipCount > 0;

				#region Globals

				Globals.FPSHack = false;
				Globals.enableSound = _enableSound;
				Globals.palEmulation = _PALMode;
				Globals.FrameSkipCount = _frameSkipCount;
				Globals.Bitrate = settings.Bitrate;
				
				#endregion

				UseDebugStopWatch = false;

				if (this.NavigationContext.QueryString.ContainsKey("index"))
				{
					string indexText = this.NavigationContext.QueryString["index"];
					// -1 means no save slot was requested.
					int slot = -1;
					if (NavigationContext.QueryString.ContainsKey("savestate"))
					{
						slot = int.Parse(NavigationContext.QueryString["savestate"]);
					}
					this.NavigationContext.QueryString.Clear();

					int index = int.Parse(indexText);

					var dataService = App.Locator.NESItem.NESItemDataService;
					// FirstOrDefault returns null when no entry has this index, which is handled
					// right below.
					this._currentGame = dataService.Data.Where(n => n.Index == index).FirstOrDefault();

					if (this._currentGame == null)
					{
						this.DisplayError("Load error", "Unable to find the game in the local database.");

						if (this.NavigationService.CanGoBack) this.NavigationService.GoBack();
						else this.NavigationService.Navigate(this._mainPageUri);
						return;
					}

					this._currentGame.PlayCount++;
					this._currentGame.LastPlayed = DateTime.Now;

					dataService.RefreshEntry(this._currentGame);
					dataService.AddRecentlyPlayed(this._currentGame);
					dataService.SaveRecentList();

					this._details = App.Locator.Details;
					this._details.LoadEntry(index, false);
					
					if (!Initialize())
					{
						this.DisplayError("Error", "Unable to load game.");

						if (this.NavigationService.CanGoBack) this.NavigationService.GoBack();
						else this.NavigationService.Navigate(this._mainPageUri);
						return;
					}
						

					LoadContent();

					timer.UpdateInterval = (_noFPSLimit) ? TimeSpan.Zero : TimeSpan.FromSeconds(1f / _frameRateCap);
					timer.UpdateInterval = TimeSpan.Zero;

					// The default budget comes from the frameskip count at a 60 rate.
					ticksPerFrame = AutoFrameskip.GetTicksFromFrameskip(this._frameSkipCount, 60);

					// On PhoneGen 1 with automatic frameskip, sound on forces 4 skipped frames at
					// a 50 rate with a 50 sample rate; without sound it uses 2 skipped frames at
					// 60. SoundChanged applies the same pairs at runtime.
					if (Globals.enableSound && this._phoneGen == 1 && this.automaticFrameSkip)
					{
						this._frameSkipCount = 4;
					    this.ticksPerFrame = AutoFrameskip.GetTicksFromFrameskip(this._frameSkipCount, 50);
                        this._vNes.papu.updateSampleRate(50);
					}
					else if (this._phoneGen == 1 && this.automaticFrameSkip)
					{
						this._frameSkipCount = 2;
						this.ticksPerFrame = AutoFrameskip.GetTicksFromFrameskip(this._frameSkipCount, 60);
					}

					SharedGraphicsDeviceManager.Current.PresentationInterval = PresentInterval.Immediate;

					// While this page is active, its own handler deals with unhandled exceptions
					// instead of the app.
					App.HandleException = false;
					Application.Current.UnhandledException += this.CurrentOnUnhandledException;

					if (slot != -1)
					{
						// One frame is emulated with FrameSkip on before the requested slot is
						// loaded.
						_vNes.cpu.FrameSkip = true;
						_vNes.cpu.emulate();
						LoadSaveState(slot);
					}

					_pauseMenu.SoundChanged = this.SoundChanged;
					this.OrientationChanged += OnOrientationChanged;
					// Calls the handler directly to apply the current orientation; since
					// InitVirtualControls already set lastOrientation, it returns early unless the
					// orientation differs.
					this.OnOrientationChanged(this, new OrientationChangedEventArgs(this.Orientation));

					timer.Start();
				}
			}

			base.OnNavigatedTo(e);
		}
		
		/// <summary>
		/// Switches the sound global and starts or stops the audio unit, applying the PhoneGen 1
		/// frameskip pairs used in OnNavigatedTo.
		/// </summary>
		private void SoundChanged(bool enableSound)
		{
			Globals.enableSound = enableSound;

			if (Globals.enableSound)
			{
				if (_phoneGen == 1 && automaticFrameSkip)
				{
					this._frameSkipCount = 4;
				    this.ticksPerFrame = AutoFrameskip.GetTicksFromFrameskip(this._frameSkipCount, 50);
				    this._vNes.papu.updateSampleRate(50);
				}
                this._vNes.papu.start();
			}

			else
			{
                if (_phoneGen == 1 && automaticFrameSkip)
                {
                    this._frameSkipCount = 2;
                    this.ticksPerFrame = AutoFrameskip.GetTicksFromFrameskip(this._frameSkipCount, 60);
                }
                this._vNes.papu.stop();
			}
		}

		/// <summary>
		/// Returns false when NES construction or init throws; the caller then shows an error and
		/// leaves the page.
		/// </summary>
		public bool Initialize()
		{
			try
			{
				_vNes = new NES();
				_vNes.init(_currentGame.FullPath, _currentGame.FullSRAMFilePath);
			}
			catch (Exception)
			{
				return false;
			}

			// PAL mode runs the audio at a sample rate of 50.
			if (_PALMode)
			{
				// hack since VBlank is broken, I think.
				this._vNes.papu.updateSampleRate(50);
			}
			if (UseDebugStopWatch) _vNes.cpu.isDebugging = UseDebugStopWatch;

			InitVirtualControls();

			return true;
		}

		/// <summary>
		/// The constructor sets PortraitOrLandscape, so both controllers are built, each feeding
		/// kbJoy1 and sharing the page's spriteBatch. currentVirtualController is then chosen from
		/// the current orientation.
		/// </summary>
		private void InitVirtualControls()
		{

			// init landscape controller
			if (this.SupportedOrientations == SupportedPageOrientation.Landscape ||
				this.SupportedOrientations == SupportedPageOrientation.PortraitOrLandscape)
			{
				var data = VirtualControllerDataCache.GetLandscapeController(this.IsTrial);
				landscapeController = new VirtualController(data, content, _vNes.kbJoy1, spriteBatch);

                landscapeController.LoadContent();
            }

            // init portrait controller
            if (this.SupportedOrientations == SupportedPageOrientation.Portrait ||
				this.SupportedOrientations == SupportedPageOrientation.PortraitOrLandscape)
			{
				var data = VirtualControllerDataCache.GetPortraitController(this.IsTrial);
				portraitController = new VirtualController(data, content, _vNes.kbJoy1, spriteBatch);

				portraitController.LoadContent();
			}

			this.lastOrientation = this.Orientation.ToShort();
			if (this.lastOrientation == PageOrientation.Landscape)
			{
				this.currentVirtualController = this.landscapeController;
				_pauseMenuTexture = new UIElementRenderer(this.LayoutRoot, 800, 480);
			}

			else if (this.lastOrientation == PageOrientation.Portrait)
			{
				this.currentVirtualController = this.portraitController;
				_pauseMenuTexture = new UIElementRenderer(this.LayoutRoot, 480, 800);
			}

			if (this.IsTrial)
			{
				// AdComponent is initialized once per page instance; CreateOrUpdateAds applies the
				// same guard.
				if (!AdsInitalized)
				{
					AdsInitalized = true;
					AdComponent.Initialize(AppSettings.PubcenterAppId);
				}
				// setup the ads
				this.CreateOrUpdateAds(this.lastOrientation);
			}

            if (this._useKeyboard)
            {
                var hardwareKeyboardBindings = App.Locator.HardwareKeyboardButtonsCache.DataCollection;
                var order = hardwareKeyboardBindings.Select(n => n.Key).ToArray();

                // OnDraw clears the screen with the current controller's ClearColor, so in
                // keyboard mode the portrait background becomes black.
                portraitController.Data.Gamescreen.ClearColor = Color.Black;
                // The key list comes in the stored order Up, Down, Left, Right, Start, Select, A,
                // B. It is rearranged into the order Up, Down, Left, Right, A, B, Select, Start
                // that SetKeys takes.
                Keys[] keys = new[]
                {
                    order[0], // Up
                    order[1], // Down
                    order[2], // Left
                    order[3], // Right
                    order[6], // A
                    order[7], // B
                    order[5], // Select
                    order[4]  // Start
                };
                _vNes.kbJoy1.SetKeys(keys);
            }
		}

		/// <summary>
		/// Removes every existing ad and places one 480x80 banner at the top. In landscape it
		/// starts at x = 160, which centers it on an 800-wide screen: (800 - 480) / 2 = 160.
		/// </summary>
		private void CreateOrUpdateAds(PageOrientation orientation)
		{
			if (!this.IsTrial)
				return;

			if (!AdsInitalized)
			{
				AdsInitalized = true;
				AdComponent.Initialize(AppSettings.PubcenterAppId);
			}
			
			AdComponent.Current.RemoveAll();

			if (orientation == PageOrientation.Landscape)
			{
				var ad = AdComponent.Current.CreateAd(AppSettings.PubcenterAdUnitId, new Rectangle(160, 0, 480, 80));
				ad.ErrorOccurred += ad_ErrorOccurred;
			}

			else if (orientation == PageOrientation.Portrait)
			{
				var ad = AdComponent.Current.CreateAd(AppSettings.PubcenterAdUnitId, new Rectangle(0, 0, 480, 80));
				ad.ErrorOccurred += ad_ErrorOccurred;
			}
		}

		/// <summary>
		/// After an ad error, the page drops trial mode for this session. On the dispatcher it
		/// stops the timer, waits for IsWorking to clear, removes the ads and rebuilds the
		/// controllers with non-trial layouts before it restarts the timer.
		/// </summary>
		void ad_ErrorOccurred(object sender, Microsoft.Advertising.AdErrorEventArgs e)
		{
			Dictionary<string, string> attributes = new Dictionary<string, string>();
			attributes.Add("exception", e.Error.Message);
			App.appSession.tagEvent("Ad crash", attributes);

			this.Dispatcher.BeginInvoke(() =>
			{
				this.IsTrial = false;
				timer.Stop();

				GameTimer.SuppressFrame();
				while (IsWorking)
				{
					Thread.Sleep(1);
				}

				DrawableAd ad = sender as DrawableAd;
				ad.ErrorOccurred -= ad_ErrorOccurred;
				AdComponent.Current.RemoveAll();

				VirtualControllerDataCache.Reset();
				this.InitVirtualControls();

				timer.Start();
			});
		}

		protected void LoadContent()
		{
			this.savingTexture = content.Load<Texture2D>("Textures/saving2");
			_debugFont = content.Load<SpriteFont>("Fonts/DebugFont");
			// 256x224 in Bgr565, the size and format of the PPU buffer slice copied in OnDraw.
			_emulatorView = new Texture2D(SharedGraphicsDeviceManager.Current.GraphicsDevice, 256, 224, false, SurfaceFormat.Bgr565);

			// With the keyboard, the game is drawn at 640x480 starting at x = 80, centering it on
			// 800: 80 + 640 + 80 = 800.
			if (!_useKeyboard)
				_emulatorViewBounds = currentVirtualController.Data.Gamescreen.Bounds;
			else
				_emulatorViewBounds = new Rectangle(80, 0, 640, 480);

			if (_showFPS)
			{
				_frameRateCounter.LoadContent(spriteBatch);
			}
		}

		#endregion

		#region Game loop

		private void OnUpdate(object sender, GameTimerEventArgs e)
		{
			this.IsWorking = true;

			// handles critical errors. Still game breaking
			if (_vNes.cpu.crash)
			{
				timer.Stop();
				GameTimer.SuppressFrame(); // avoid slow motion
				crashed = true;

				if (!Guide.IsVisible)
				{
					var results = Guide.BeginShowMessageBox("error", "I'm sorry, but the game has crashed =(\nTap ok to go back.", new[] { "Ok" }, 0, MessageBoxIcon.Warning, null, null);
					Guide.EndShowMessageBox(results);

					results.AsyncWaitHandle.WaitOne();
					if (this.NavigationService.CanGoBack) this.NavigationService.GoBack();
					else this.NavigationService.Navigate(this._mainPageUri);
				}

				return;
			}

			// While paused, only the menu texture and ads are updated; no emulation runs.
			if (_pauseMenu.IsVisible)
			{
				_pauseMenuTexture.Render();

				if (this.IsTrial)
					AdComponent.Current.Update(e.ElapsedTime);
				return;
			}

			this.curFrameTimeTicks += e.ElapsedTime.Ticks;

			// Subtracting the budget instead of zeroing it keeps the leftover ticks, so a late
			// update is made up for on the next one.
			if (this.curFrameTimeTicks >= this.ticksPerFrame)
			{
				this.curFrameTimeTicks -= this.ticksPerFrame;

				// Input is read once per batch, before any of its frames run.
				if (!_useKeyboard)
				{
					this.currentVirtualController.Update();
				}
				else
				{
					this._vNes.kbJoy1.Update();
				}

				// Runs _frameSkipCount frames with FrameSkip on, then one with it off; with a
				// count of 2, each accepted update runs 3 frames.
				_vNes.cpu.FrameSkip = true;
				for (int i = 0; i < this._frameSkipCount; i++)
				{
					_vNes.cpu.emulate();
				}

				_vNes.cpu.FrameSkip = false;
				_vNes.cpu.emulate();

				if (this.IsTrial)
					AdComponent.Current.Update(e.ElapsedTime);
			}

			else
			{
				// skip rendering a frame if the frame is coming too soon
				GameTimer.SuppressFrame();
			}

			this.IsWorking = false;
		}



		private void OnDraw(object sender, GameTimerEventArgs e)
		{
			IsWorking = true;
			// crashed: draw a black screen, clear all buffers
			if (crashed)
			{
				SharedGraphicsDeviceManager.Current.GraphicsDevice.Clear(Color.Black);
				return;
			}

			// currently in the pause menu -- don't update the emulator
			if (_pauseMenu.IsVisible)
			{
				SharedGraphicsDeviceManager.Current.GraphicsDevice.Clear(Color.Black);
				spriteBatch.Begin(SpriteSortMode.Deferred, null, SamplerState.PointClamp, null, null);
				// Draws the last game frame dimmed by _pausedColor, then overlays the rendered
				// pause menu texture.
				spriteBatch.Draw(_emulatorView, _useKeyboard ? _emulatorViewBounds : this.currentVirtualController.Data.Gamescreen.Bounds, _pausedColor);

				_pauseMenuTexture.Render();
				spriteBatch.Draw(_pauseMenuTexture.Texture, Microsoft.Xna.Framework.Vector2.Zero, Microsoft.Xna.Framework.Color.White);

				if (IsTrial)
					AdComponent.Current.Draw();
				spriteBatch.End();
			}

			// currently in game
			else
			{
				SharedGraphicsDeviceManager.Current.GraphicsDevice.Clear(this.currentVirtualController.Data.Gamescreen.ClearColor);

				spriteBatch.Begin(SpriteSortMode.Deferred, null, SamplerState.PointClamp, null, null);
				if (IsTrial)
					AdComponent.Current.Draw();

				// The texture is re-uploaded only when the PPU marks a new frame, and the flag is
				// cleared after the copy.
				if (_vNes.ppu.IsTextureDirty)
				{
					// The texture is unbound from the device first, because XNA does not allow
					// SetData on a texture set on the device.
					SharedGraphicsDeviceManager.Current.GraphicsDevice.Textures[0] = null;
					
					// CurrentBuffer picks which of the PPU's two buffers holds the finished frame.
					if (_vNes.ppu.CurrentBuffer)
					{
						_emulatorView.SetData(_vNes.ppu.buffer1, CroppedBufferStart, CroppedBufferLength);
					}

					else
					{
						_emulatorView.SetData(_vNes.ppu.buffer2, CroppedBufferStart, CroppedBufferLength);
					}

					_vNes.ppu.IsTextureDirty = false;
				}

				spriteBatch.Draw(_emulatorView, _useKeyboard ? _emulatorViewBounds : this.currentVirtualController.Data.Gamescreen.Bounds, Color.White);

				spriteBatch.End();

				// The controller draws after spriteBatch.End, over the game image.
				if (!_useKeyboard)
				{
					this.currentVirtualController.Draw();
				}

				if (_isSaving)
				{
					spriteBatch.Begin(SpriteSortMode.Deferred, null, SamplerState.PointClamp, null, null);
					var gameScreen = this.currentVirtualController.Data.Gamescreen;
					// The saving indicator sits at the game screen's top-right corner, 167 pixels
					// in from its right edge.
					var x = gameScreen.Bounds.X + gameScreen.Bounds.Width - 167;
					var y = gameScreen.Bounds.Y;
					var position = new Microsoft.Xna.Framework.Vector2(x, y);
					spriteBatch.Draw(this.savingTexture, position, Color.White);
					spriteBatch.End();
				}
			}

			this.IsWorking = false;
		}

		#endregion
	}
}
