using System;

namespace Leaderboards
{
    /// <summary>
    /// The Game Center sign-in service as the weekly event uses it; the signature handler gets
    /// (success, publicKeyUrl, signatureBase64, saltBase64, timestamp).
    /// </summary>
    public interface IGameCenter
    {
        bool IsAuthenticated { get; }
        string LocalPlayerId { get; }
        string LocalPlayerAlias { get; }

        event Action AuthenticationChanged;
        event Action<bool, string, string, string, ulong> IdentityVerificationSignatureGeneratedIos;

        void GenerateIdentityVerificationSignature();
        void AuthenticateWithUI(Action onComplete);
    }
}
