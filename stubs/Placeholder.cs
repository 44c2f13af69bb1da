// Empty until the engine stand-in arrives.
