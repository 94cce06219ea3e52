/*
 * Checks that BlickContract.AssertValid accepts a well-formed Blick and rejects each broken rule
 * with a message that names it. TestBlick defaults to a valid Blick, and each failing case
 * overrides one property through an init setter, so every case breaks exactly one rule. The test
 * then expects an NUnit AssertionException whose message contains the given text.
 */
using Microsoft.Extensions.DependencyInjection;
using TELTATRO.Blicks.Contracts;
using TELTATRO.Blicks.TestKit.Assertions;
using NUnit.Framework;

namespace TELTATRO.Blicks.TestKit.Tests;

public sealed class BlickContractTests
{
    [Test]
    public void AssertValidPassesAValidBlick()
    {
        Assert.DoesNotThrow(BlickContract.AssertValid<TestBlick>);
    }

    private static IEnumerable<TestCaseData> BrokenRules()
    {
        yield return Broken("empty name", new TestBlick { Name = "" }, "IBlick.Name must not be null or empty");
        yield return Broken("unparseable version", new TestBlick { Version = "one" }, "is not a parseable NuGet version");
        yield return Broken("placeholder version", new TestBlick { Version = BlickAssemblyVersion.Placeholder }, "the version was not injected at pack time");
        yield return Broken("empty group", new TestBlick { Group = "" }, "IBlick.Group must not be null or empty");
        yield return Broken("null nav items", new TestBlick { NavItems = null }, "GetNavItems() returned null");
        // The parent's null route marks a group node, as in HelloBlick; only the child's empty
        // route is broken.
        yield return Broken("empty child route", new TestBlick { NavItems = [new("Group", null, [new("Child", "")])] }, "child Route must not be empty");
        yield return Broken("widget without component type", new TestBlick { Widgets = [new("Widget", null!)] }, "ComponentType must not be null");
        // This case passes a type, not an instance, so AssertValid has to construct it and fails
        // for want of a public parameterless constructor.
        yield return new TestCaseData(new Action(() => BlickContract.AssertValid(typeof(NoParameterlessConstructorBlick))), "has no public parameterless constructor").SetName("no public parameterless constructor");
    }

    private static TestCaseData Broken(string rule, TestBlick blick, string message)
    {
        return new TestCaseData(new Action(() => BlickContract.AssertValid(blick)), message).SetName(rule);
    }

    [TestCaseSource(nameof(BrokenRules))]
    public void AssertValidFailsOnEachBrokenRule(Action check, string message)
    {
        Assert.That(Assert.Throws<AssertionException>(check)?.Message, Does.Contain(message));
    }

    public class TestBlick : IBlick
    {
        public string Name { get; init; } = "Test.Blicks";
        public string Version { get; init; } = "1.0.0";
        public string Group { get; init; } = "TELTATRO";
        public IEnumerable<BlickNavItem>? NavItems { get; init; } = [new("Test", "/test")];
        /// <summary>
        /// typeof(object) is enough here; these tests show only that a non-null ComponentType
        /// passes.
        /// </summary>
        public IEnumerable<BlickWidget>? Widgets { get; init; } = [new("Test", typeof(object))];
        /// <summary>
        /// The null-forgiving operators let a case return null from GetNavItems or GetWidgets to
        /// reach AssertValid's null checks.
        /// </summary>
        public IEnumerable<BlickNavItem> GetNavItems() => NavItems!;
        public IEnumerable<BlickWidget> GetWidgets() => Widgets!;
        public void ConfigureServices(IServiceCollection services) { }
    }

    public sealed class NoParameterlessConstructorBlick : TestBlick
    {
        public NoParameterlessConstructorBlick(string name)
        {
            Name = name;
        }
    }
}
