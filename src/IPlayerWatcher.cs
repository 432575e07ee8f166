/*
 * Declares the contract for a player hook: Start and Stop bracket the watching, and the
 * SongChanged and PlayerStopped events report the player's state to subscribers, which attach
 * before Start.
 */
using System;

namespace Plugin
{
	// Player Watchers delegates
	public delegate void WAWindowSongStoppedEventHandler(object source, EventArgs e);
	public delegate void PEWindowSongChangedEventHandler(object source, EventArgs e);

	public delegate void PlayerStoppedEventHandler(
		object source, 
		EventArgs e);
	public delegate void SongChangedEventHandler(
		object source, 
		SongChangedEventArgs e);

	public interface IPlayerWatcher
	{
		void Start();
		void Stop();
		event SongChangedEventHandler SongChanged;
		event PlayerStoppedEventHandler PlayerStopped;

		bool Started
		{
			get; set;
		}
	}
}
