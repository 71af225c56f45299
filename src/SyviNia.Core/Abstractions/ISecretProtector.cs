namespace SyviNia.Core.Abstractions;

/// <summary>Encrypts secrets for the current user before they are stored.</summary>
public interface ISecretProtector
{
    /// <summary>False where the platform offers no secure store.</summary>
    bool IsSupported { get; }

    string Protect(string plainText);

    string Unprotect(string protectedText);
}
