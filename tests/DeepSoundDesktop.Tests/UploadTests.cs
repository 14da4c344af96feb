using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DeepSoundDesktop.Functions;
using Xunit;

namespace DeepSoundDesktop.Tests;

/// <summary>
/// The upload and import screens run in WPF controls; what of them runs here is the retry that
/// sends a published track's conversion.
/// </summary>
public class UploadTests
{
    [Fact]
    public async Task ConversionIsRetriedUntilItGoesThrough()
    {
        var calls = 0;
        var done = new TaskCompletionSource();

        PollyController.RunRetryPolicyFunction(new List<Func<Task>>
        {
            () =>
            {
                if (++calls < 3)
                    throw new InvalidOperationException("the site is busy");
                done.SetResult();
                return Task.CompletedTask;
            }
        }, retryCount: 4, everySecond: 0);

        await done.Task.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.Equal(3, calls);
    }
}
