// Stand-in for InputKit.Maui: the validation rules that input fields check their value against.
using System.Text.RegularExpressions;

namespace InputKit.Shared.Validations;

public interface IValidation
{
    /// <summary>Shown to the user when <see cref="Validate"/> fails.</summary>
    string Message { get; }

    bool Validate(object value);
}

/// <summary>Passes when the value is non-empty text (not only white space), or a non-null non-text value.</summary>
public class RequiredValidation : IValidation
{
    public string Message { get; } = "This field is required.";

    public bool Validate(object value) => value is string text ? !string.IsNullOrWhiteSpace(text) : value != null;
}

/// <summary>Passes when the value's text matches <see cref="Pattern"/>; no pattern passes everything.</summary>
public class RegexValidation : IValidation
{
    public string Message { get; set; } = "The format is not valid.";

    public string Pattern { get; set; }

    public bool Validate(object value)
    {
        if (string.IsNullOrEmpty(Pattern))
            return true;
        return Regex.IsMatch(value?.ToString() ?? string.Empty, Pattern);
    }
}
