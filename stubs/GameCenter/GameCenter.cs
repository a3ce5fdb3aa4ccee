// Stand-in for Game Center (a sign-in service): signs in a local player from host.json
// (gameCenter.playerId, gameCenter.playerAlias) and signs identity claims with values computed
// from the player and the time. The weekly-events server stand-in checks them the same way.
using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace Leaderboards
{
    public class GameCenter : IGameCenter
    {
        public event Action AuthenticationChanged = delegate { };
        public event Action<bool, string, string, string, ulong> IdentityVerificationSignatureGeneratedIos = delegate { };

        public bool IsAuthenticated { get; private set; }
        public string LocalPlayerId { get { return IsAuthenticated ? HostSettings.Get("gameCenter.playerId", "G:0001") : string.Empty; } }
        public string LocalPlayerAlias { get { return IsAuthenticated ? HostSettings.Get("gameCenter.playerAlias", "Player") : string.Empty; } }

        public void AuthenticateWithUI(Action onComplete)
        {
            SetAuthenticated(true);
            if (onComplete != null)
                onComplete();
        }

        /// <summary>Stand-in only: a test's own call signs the player out.</summary>
        public void SignOut()
        {
            SetAuthenticated(false);
        }

        public void GenerateIdentityVerificationSignature()
        {
            if (!IsAuthenticated)
            {
                IdentityVerificationSignatureGeneratedIos(false, null, null, null, 0);
                return;
            }
            var ts = (ulong)DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            var salt = Convert.ToBase64String(RandomNumberGenerator.GetBytes(8));
            var sig = Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(LocalPlayerId + ":" + ts + ":" + salt)));
            IdentityVerificationSignatureGeneratedIos(true, "local://gamecenter/public-key", sig, salt, ts);
        }

        private void SetAuthenticated(bool value)
        {
            if (IsAuthenticated == value)
                return;
            IsAuthenticated = value;
            Debug.Log("GameCenter: authenticated=" + value + " " + LocalPlayerId);
            AuthenticationChanged();
        }
    }
}
