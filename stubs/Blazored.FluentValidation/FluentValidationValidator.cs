// Stands in for Blazored.FluentValidation's FluentValidationValidator component. Inside an EditForm it finds
// the FluentValidation validator for the form model's type (registered in DI as IValidator<T>, else the first
// non-abstract IValidator<T> class in the model's assembly or another loaded assembly, created through DI or
// its constructor), runs it with Options (rule sets) when the form validates, when a field changes (that
// field's messages only) and in ValidateAsync, and puts the messages into the EditContext.
using System.Collections;
using System.Collections.Concurrent;
using System.Reflection;
using FluentValidation;
using FluentValidation.Internal;
using FluentValidation.Results;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.DependencyInjection;

namespace Blazored.FluentValidation;

public class FluentValidationValidator : ComponentBase, IDisposable
{
    private static readonly ConcurrentDictionary<Type, Type?> FoundValidatorTypes = new();

    private EditContext? _editContext;
    private ValidationMessageStore? _messages;

    [Inject] private IServiceProvider ServiceProvider { get; set; } = default!;

    [CascadingParameter] private EditContext? CurrentEditContext { get; set; }

    /// <summary>The rule sets (and other strategy options) used when the form validates or a field changes.</summary>
    [Parameter] public Action<ValidationStrategy<object>>? Options { get; set; }

    protected override void OnParametersSet()
    {
        if (CurrentEditContext is null)
            throw new InvalidOperationException(
                $"{nameof(FluentValidationValidator)} needs a cascading EditContext: put it inside an EditForm.");
        if (ReferenceEquals(CurrentEditContext, _editContext))
            return;
        Detach();
        _editContext = CurrentEditContext;
        _messages = new ValidationMessageStore(_editContext);
        _editContext.OnValidationRequested += OnValidationRequested;
        _editContext.OnFieldChanged += OnFieldChanged;
    }

    /// <summary>
    /// Validates the whole model with the given strategy (Options when null), replaces this validator's
    /// messages and returns true when there are no failures.
    /// </summary>
    public async Task<bool> ValidateAsync(Action<ValidationStrategy<object>>? options = null)
    {
        var editContext = _editContext ?? throw new InvalidOperationException(
            $"{nameof(FluentValidationValidator)} has not been rendered inside an EditForm yet.");
        var result = await CreateValidator(editContext.Model).ValidateAsync(CreateContext(editContext.Model, options ?? Options));
        Publish(editContext, result, null);
        return result.IsValid;
    }

    private void OnValidationRequested(object? sender, ValidationRequestedEventArgs e)
    {
        var editContext = _editContext!;
        var result = CreateValidator(editContext.Model).Validate(CreateContext(editContext.Model, Options));
        Publish(editContext, result, null);
    }

    private void OnFieldChanged(object? sender, FieldChangedEventArgs e)
    {
        var editContext = _editContext!;
        var result = CreateValidator(editContext.Model).Validate(CreateContext(editContext.Model, Options));
        Publish(editContext, result, e.FieldIdentifier);
    }

    private static IValidationContext CreateContext(object model, Action<ValidationStrategy<object>>? options) =>
        options is null ? new ValidationContext<object>(model) : ValidationContext<object>.CreateWithOptions(model, options);

    /// <summary>Puts the failures into the store: all of them, or only those of one changed field.</summary>
    private void Publish(EditContext editContext, ValidationResult result, FieldIdentifier? onlyField)
    {
        var messages = _messages!;
        if (onlyField is { } field)
            messages.Clear(field);
        else
            messages.Clear();
        foreach (var failure in result.Errors)
        {
            var failureField = ToFieldIdentifier(editContext.Model, failure.PropertyName ?? string.Empty);
            if (onlyField is null || onlyField.Value.Equals(failureField))
                messages.Add(failureField, failure.ErrorMessage);
        }
        editContext.NotifyValidationStateChanged();
    }

    /// <summary>"Name" → (model, "Name"); "Address.Street" or "Items[0].Name" → (owning object, last name).</summary>
    private static FieldIdentifier ToFieldIdentifier(object model, string propertyPath)
    {
        var segments = propertyPath.Split('.');
        object? owner = model;
        for (var i = 0; i < segments.Length - 1 && owner is not null; i++)
            owner = GetMemberValue(owner, segments[i]);
        return owner is null
            ? new FieldIdentifier(model, propertyPath)
            : new FieldIdentifier(owner, segments[^1]);
    }

    private static object? GetMemberValue(object owner, string segment)
    {
        var bracket = segment.IndexOf('[');
        var name = bracket < 0 ? segment : segment[..bracket];
        var value = owner.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance)?.GetValue(owner);
        if (bracket < 0 || value is null)
            return value;
        var key = segment[(bracket + 1)..].TrimEnd(']');
        return value switch
        {
            IList list when int.TryParse(key, out var index) && index >= 0 && index < list.Count => list[index],
            IDictionary dictionary when dictionary.Contains(key) => dictionary[key],
            _ => null,
        };
    }

    private IValidator CreateValidator(object model)
    {
        var modelType = model.GetType();
        var serviceType = typeof(IValidator<>).MakeGenericType(modelType);
        if (ServiceProvider.GetService(serviceType) is IValidator registered)
            return registered;
        var validatorType = FoundValidatorTypes.GetOrAdd(modelType, FindValidatorType)
            ?? throw new InvalidOperationException($"No FluentValidation validator found for {modelType.FullName}.");
        return (IValidator)ActivatorUtilities.CreateInstance(ServiceProvider, validatorType);
    }

    private static Type? FindValidatorType(Type modelType)
    {
        var serviceType = typeof(IValidator<>).MakeGenericType(modelType);
        var assemblies = new[] { modelType.Assembly }
            .Concat(AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic))
            .Distinct();
        foreach (var assembly in assemblies)
        {
            var found = LoadableTypes(assembly).FirstOrDefault(t =>
                t is { IsClass: true, IsAbstract: false, ContainsGenericParameters: false } && serviceType.IsAssignableFrom(t));
            if (found is not null)
                return found;
        }
        return null;
    }

    private static IEnumerable<Type> LoadableTypes(Assembly assembly)
    {
        try
        {
            return assembly.GetTypes();
        }
        catch (ReflectionTypeLoadException ex)
        {
            return ex.Types.Where(t => t is not null)!;
        }
    }

    private void Detach()
    {
        if (_editContext is null)
            return;
        _editContext.OnValidationRequested -= OnValidationRequested;
        _editContext.OnFieldChanged -= OnFieldChanged;
        _messages?.Clear();
        _editContext.NotifyValidationStateChanged();
        _editContext = null;
        _messages = null;
    }

    public void Dispose() => Detach();
}
