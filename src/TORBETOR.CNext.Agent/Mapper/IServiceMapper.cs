/*
 * Contract exposing a single parameterless configuration step that returns nothing.
 */
using AutoMapper;

namespace TORBETOR.CNext.Agent.Mapper
{
    public interface IServiceMapper
    {
        void Configure();
    }
}
