/*
 * Runs each async action under a shared retry policy that catches any exception and retries up to
 * retryCount times, waiting everySecond seconds before each retry.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Polly;

namespace DeepSoundDesktop.Functions;

public static class PollyController
{
    public static void RunRetryPolicyFunction(List<Func<Task>> actionList, int retryCount = 4, int everySecond = 4)
    {
        var retryPolicy = Policy.Handle<Exception>()
            .WaitAndRetryAsync(retryCount, i => TimeSpan.FromSeconds(everySecond));

        foreach (var action in actionList)
        {
            // ExecuteAsync is not awaited, so the method returns while the actions and their
            // retries may still be running.
            retryPolicy.ExecuteAsync(action);
        }
    }
}
