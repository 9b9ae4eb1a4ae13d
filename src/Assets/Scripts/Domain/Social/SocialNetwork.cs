/*
 * Contract for a social account: sign in or out, report link state, expose player profile data,
 * and map a friend to an id and a photo URL.
 */
using UnityEngine;

namespace Assets.Scripts.Domain.Social {
	public interface SocialNetwork {
		
		// keys to localized texts;
		string signInTextId { get ;}
		string signOutTextId { get ;}
		
		string postUrl { get ;}
		
		bool isLinked { get ;}
		bool hasPlayerId { get; }
		
		string playerPhotoUrl { get; }
		string firstName { get; }
		string playerId { get; }
		
		void signIn ();
	
		void signOut ();
		
		string getIdOf( Friend friend );
		string getPhotoUrlOf( Friend friend );
		
	}
	
}
