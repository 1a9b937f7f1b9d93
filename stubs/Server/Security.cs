// Stands in for the back-end's security: SM4-CBC decryption of the login fields as the app's
// EncryptHelper.SM4Encrypt makes them (key = first 16 chars of its Key, IV = its IV, PKCS7, upper-case
// hex) and the JWT the app reads its claims from.
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using Microsoft.IdentityModel.Tokens;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities.Encoders;

namespace SysaRen.Server;

public class Security
{
    const string Issuer = "sysaRen.Server";
    const string Audience = "sysaRen.Mobile";
    readonly byte[] _sm4Key, _sm4IV, _key;
    readonly TimeSpan _lifetime;

    /// <param name="cfg">Sm4:Key (32 chars, first 16 used) and Sm4:IV default to the app's EncryptHelper values;
    /// Jwt:Key (any text, ≥ 32 bytes) defaults to a random key kept in {state}/jwt.key; Jwt:LifetimeMinutes defaults to 720.</param>
    public Security(IConfiguration cfg, Store store)
    {
        _sm4Key = Encoding.UTF8.GetBytes((cfg["Sm4:Key"] ?? "REPLACE_WITH_32_CHARACTER_KEY___")[..16]);
        _sm4IV = Encoding.UTF8.GetBytes(cfg["Sm4:IV"] ?? "REPLACE_IV_16CH_");
        var configured = cfg["Jwt:Key"];
        if (!string.IsNullOrEmpty(configured)) _key = SHA256.HashData(Encoding.UTF8.GetBytes(configured));
        else
        {
            var file = Path.Combine(store.StateDir, "jwt.key");
            if (!File.Exists(file)) File.WriteAllText(file, Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)));
            _key = Convert.FromBase64String(File.ReadAllText(file).Trim());
        }
        _lifetime = TimeSpan.FromMinutes(double.TryParse(cfg["Jwt:LifetimeMinutes"], out var m) && m > 0 ? m : 720);
    }

    /// <summary>Hex → SM4/CBC/PKCS7 → UTF-8; null when the text is not such a ciphertext.</summary>
    public string? Sm4Decrypt(string? hex)
    {
        if (string.IsNullOrWhiteSpace(hex)) return null;
        try
        {
            var cipher = CipherUtilities.GetCipher("SM4/CBC/PKCS7Padding");
            cipher.Init(false, new ParametersWithIV(ParameterUtilities.CreateKeyParameter("SM4", _sm4Key), _sm4IV));
            return Encoding.UTF8.GetString(cipher.DoFinal(Hex.Decode(hex.Trim())));
        }
        catch (Exception) { return null; }
    }

    /// <summary>HS256 token with the claims the app reads (RealName, InstitutionalName, exp) and the user's id.</summary>
    public string CreateToken(UserRow u)
    {
        var now = DateTime.UtcNow;
        var claims = new[]
        {
            new Claim("sub", u.Guid.ToString()),
            new Claim("UserGuid", u.Guid.ToString()),
            new Claim("UserName", u.UserName),
            new Claim("RealName", u.RealName),
            new Claim("InstitutionalName", u.Ex_Institutional ?? ""),
        };
        var token = new JwtSecurityToken(Issuer, Audience, claims, now, now + _lifetime,
            new SigningCredentials(new SymmetricSecurityKey(_key), SecurityAlgorithms.HmacSha256));
        return new JwtSecurityTokenHandler().WriteToken(token);
    }

    /// <summary>The user id of a valid token; otherwise null and why ("过期" or "无效").</summary>
    public (Guid? user, string? why) ReadToken(string? token)
    {
        if (string.IsNullOrWhiteSpace(token)) return (null, "无效");
        var handler = new JwtSecurityTokenHandler { MapInboundClaims = false };
        try
        {
            handler.ValidateToken(token, new TokenValidationParameters
            {
                ValidIssuer = Issuer,
                ValidAudience = Audience,
                IssuerSigningKey = new SymmetricSecurityKey(_key),
                ClockSkew = TimeSpan.Zero,
            }, out var validated);
            var id = ((JwtSecurityToken)validated).Claims.FirstOrDefault(c => c.Type == "UserGuid")?.Value;
            return Guid.TryParse(id, out var g) ? (g, null) : (null, "无效");
        }
        catch (SecurityTokenExpiredException) { return (null, "过期"); }
        catch (Exception) { return (null, "无效"); }
    }
}
