/*
 * Registers infrastructure services for dependency injection: a singleton AES crypto service,
 * keyed SQL repositories built from the connection string named by their key, and logging that
 * sends logs to Seq and enriches them with application name, environment and build version.
 */
using System;
using System.Reflection;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.AmbientMetadata;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Diagnostics.Enrichment;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using ELVIREN.Shared.Application.Encryptions;
using ELVIREN.Shared.Application.Repositories;
using ELVIREN.Shared.Infrastructure.Encryptions;
using ELVIREN.Shared.Infrastructure.Repositories;

namespace ELVIREN.Shared.Infrastructure;

public static class DependencyInjection
{
	public static void AddCryptoService(this IServiceCollection services)
	{
		services.AddSingleton<ICryptoService, AesCryptoService>();
	}

	public static void AddSqlRepository(this IServiceCollection services, string key)
	{
		// The factory runs when the key is first resolved, not here, so a missing connection
		// string only fails then; each key then keeps one instance.
		services.AddKeyedSingleton<IRepository>(key, CreateSqlRepository);
	}

	private static SqlRepository CreateSqlRepository(IServiceProvider sp, object? key)
	{
		// A null key gives a null string despite the null-forgiving operator, and the check below
		// rejects it.
		string strKey = key?.ToString()!;
		if (string.IsNullOrEmpty(strKey)) {
			throw new ArgumentNullException(nameof(key));
		}

		string? cs = sp.GetRequiredService<IConfiguration>().GetConnectionString(strKey);
		if (string.IsNullOrEmpty(cs)) {
			throw new NullReferenceException($"Connection string: {strKey} is required");
		}

		// GetService, not GetRequiredService, so the repository may get a null logger.
		var logger = sp.GetService<ILogger<SqlRepository>>();
		return new SqlRepository(cs, logger);
	}
	
	public static void SetupLogging(this IHostApplicationBuilder builder)
	{
		// Seq for logging
		builder.Logging.AddSeq(builder.Configuration.GetSection("Seq"));
		// mandatory for Enrichment
		builder.Logging.EnableEnrichment();
		// Enables the build version in enrichment; its value is supplied by the metadata options
		// below.
		builder.Services.AddApplicationLogEnricher(opt => { opt.BuildVersion = true; });
		builder.Services.AddApplicationMetadata(opt =>
		{
			opt.ApplicationName = builder.Configuration["INSTANCE_ID"] ?? "local";
			opt.EnvironmentName = builder.Environment.EnvironmentName;

			var assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
			var version = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
							?? assembly.GetName().Version?.ToString(3)
							?? "unknown";
			opt.BuildVersion = version;
		});
	}
}
